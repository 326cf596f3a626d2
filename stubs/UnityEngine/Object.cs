// Stands in for Unity's Object: instance ids, names, Unity's null for destroyed objects, Instantiate, Destroy and Find.
using System;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id;
		string m_name;
		internal bool destroyed;

		public Object() { }

		/// <summary>
		/// Destroyed objects still read and write their name here; Unity throws.
		/// </summary>
		public virtual string name { get { return m_name; } set { m_name = value; } }

		public int GetInstanceID()
		{
			if (id == 0) id = Interlocked.Increment(ref lastId);
			return id;
		}

		internal Object CloneShallow()
		{
			Object o = (Object)MemberwiseClone();
			o.id = 0;
			o.destroyed = false;
			return o;
		}

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return other == null ? destroyed : ReferenceEquals(this, other); }
		public override int GetHashCode() { return GetInstanceID(); }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Scene.Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Scene.Clone(original, true, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Scene.pendingDestroy.Add(new Scene.Pending { obj = obj, time = Time.now + t }); }
		public static void DestroyImmediate(Object obj) { Scene.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (ReferenceEquals(go, null) && target is Component) go = ((Component)target).gameObject;
			if (!IsNull(go)) go.transform.root.gameObject.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = Scene.FindAll(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type) { return Scene.FindAll(type); }
	}
}
