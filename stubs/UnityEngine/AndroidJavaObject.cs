// Stands in for Unity's AndroidJavaObject, which stands for the phone: every call is logged and answers a default
// value; a Java object answer is a new stand-in object named after the call, so chains of calls go on.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected string className;

		protected AndroidJavaObject() { }

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Log("new " + className, args);
		}

		static void Log(string what, object[] args)
		{
			Debug.Log("[AndroidJava] " + what + "(" + (args == null ? "" : string.Join(", ", Array.ConvertAll(args, a => "" + a))) + ")");
		}

		T Answer<T>(string what, object[] args)
		{
			Log(className + "." + what, args);
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject { className = className + "." + what };
			return default(T);
		}

		public void Call(string methodName, params object[] args) { Log(className + "." + methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Log(className + "." + methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T Get<T>(string fieldName) { return Answer<T>(fieldName, null); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null); }
		public void Set<T>(string fieldName, T val) { Log(className + "." + fieldName + " =", new object[] { val }); }
		public void Dispose() { }
		public override string ToString() { return className; }
	}
}
