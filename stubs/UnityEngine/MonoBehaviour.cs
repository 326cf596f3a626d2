// Stands in for Unity's MonoBehaviour: the engine's messages (called by Scene/EngineLoop), coroutines and Invoke.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, isOn;
		internal List<Coroutine> routines;

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Scene.Message(this, "Awake");
				if (destroyed || !m_go.activeInHierarchy) return;
			}
			if (m_enabled && !isOn)
			{
				isOn = true;
				Scene.Message(this, "OnEnable");
			}
		}

		internal void Deactivate(bool stopRoutines)
		{
			if (isOn)
			{
				isOn = false;
				Scene.Message(this, "OnDisable");
			}
			if (stopRoutines) StopAllCoroutines();
		}

		internal void EnabledChanged()
		{
			if (!m_go.inScene || !m_go.activeInHierarchy) return;
			if (m_enabled) Activate();
			else Deactivate(false);
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Scene.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartByName(methodName, null, false); }
		public Coroutine StartCoroutine(string methodName, object value) { return StartByName(methodName, value, true); }

		Coroutine StartByName(string methodName, object value, bool hasArg)
		{
			MethodInfo m = Scene.Find(GetType(), methodName, hasArg ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Scene.StartRoutine(this, Scene.Call(this, m, value, hasArg) as IEnumerator, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			if (routines == null) return;
			foreach (Coroutine c in routines.ToArray()) if (c.method == methodName) Scene.Finish(c);
		}

		public void StopAllCoroutines()
		{
			if (routines == null) return;
			foreach (Coroutine c in routines.ToArray()) Scene.Finish(c);
		}

		public void Invoke(string methodName, float time) { Scene.invokes.Add(new Scene.Invocation { mb = this, name = methodName, time = Time.now + time, rate = -1f }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Scene.invokes.Add(new Scene.Invocation { mb = this, name = methodName, time = Time.now + time, rate = repeatRate }); }
		public void CancelInvoke() { Scene.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Scene.CancelInvoke(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
