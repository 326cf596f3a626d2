// Stands in for Unity's GameObject: components, activation, tag/layer, lookups by name/tag and messages by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool m_active = true, inScene, keep;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object", true) { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			m_transform = new Transform();
			Attach(m_transform);
			if (inScene) Scene.objects.Add(this);
		}

		internal void Attach(Component c)
		{
			c.m_go = this;
			components.Add(c);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is taken as a tag in this stub, while Unity throws when a tag is set that is
		/// not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept in this stub, while Unity accepts only layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent) if (!t.m_go.m_active) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			bool was = activeInHierarchy;
			m_active = value;
			if (was != activeInHierarchy) Scene.ActivationChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			Component c = (Component)Activator.CreateInstance(type, true);
			Scene.SerializedDefaults(c, 0);
			Attach(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (inScene && !ReferenceEquals(mb, null))
			{
				Scene.behaviours.Add(mb);
				if (activeInHierarchy) mb.Activate();
			}
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			List<Component> l = Scene.Collect(this, type, false, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Scene.ToArray<T>(Scene.Collect(this, typeof(T), includeInactive, false)); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				Component c = t.m_go.activeInHierarchy ? t.m_go.GetComponent(typeof(T)) : null;
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { Scene.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value) { Scene.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, SendMessageOptions options) { Scene.Send(this, methodName, null, false, options, 0); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Scene.Send(this, methodName, value, true, options, 0); }
		public void SendMessageUpwards(string methodName) { Scene.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 1); }
		public void SendMessageUpwards(string methodName, object value) { Scene.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, 1); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Scene.Send(this, methodName, null, false, options, 1); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Scene.Send(this, methodName, value, true, options, 1); }
		public void BroadcastMessage(string methodName) { Scene.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 2); }
		public void BroadcastMessage(string methodName, object value) { Scene.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, 2); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Scene.Send(this, methodName, null, false, options, 2); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { Scene.Send(this, methodName, value, true, options, 2); }

		/// <summary>
		/// The clip is not sampled in this stub, so the object keeps its pose, whereas Unity poses
		/// the object as the clip stands at that time.
		/// </summary>
		public void SampleAnimation(AnimationClip animation, float time) { }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') >= 0)
			{
				bool rootOnly = name.StartsWith("/");
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in Scene.objects)
				{
					if (go.destroyed || go.name != parts[0] || (rootOnly && go.m_transform.m_parent != null) || !go.activeInHierarchy) continue;
					Transform t = parts.Length > 1 ? go.m_transform.Find(parts[1]) : go.m_transform;
					if (t != null && t.m_go.activeInHierarchy) return t.m_go;
				}
				return null;
			}
			foreach (GameObject go in Scene.objects) if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, while Unity throws for it;
		/// FindGameObjectWithTag and FindWithTag in turn give null here.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Scene.objects.FindAll(go => !go.destroyed && go.tag == tag && go.activeInHierarchy).ToArray();
		}
	}
}
