// Stands in for Unity's scene internals: the object lists, message dispatch by reflection, activation,
// coroutine scheduling, invokes, destruction and Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	internal static class Scene
	{
		internal sealed class Pending { public Object obj; public double time; }
		internal sealed class Invocation { public MonoBehaviour mb; public string name; public double time; public float rate; public bool done; }
		internal sealed class LevelLoad { public string name; public AsyncOperation op; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Pending> pendingDestroy = new List<Pending>();
		internal static readonly List<LevelLoad> pendingLoads = new List<LevelLoad>();
		static readonly Dictionary<string, int> levels = new Dictionary<string, int>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Unity's serializer leaves no serialized field null: strings become "", arrays and lists empty, and
		// [Serializable] classes new instances (to a depth of 7), for scripts added at run time as for scene objects.
		internal static void SerializedDefaults(object o, int depth)
		{
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.GetValue(o) != null || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
					Type ft = f.FieldType;
					object v = null;
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						v = Activator.CreateInstance(ft);
						SerializedDefaults(v, depth + 1);
					}
					if (v != null) f.SetValue(o, v);
				}
		}

		// Methods by name, private and inherited ones too; the one whose parameter count fits is preferred.
		internal static MethodInfo Find(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
					if (m.Name == name && !m.IsGenericMethodDefinition) { found = m; break; }
			methods[key] = found;
			return found;
		}

		internal static object Call(object target, MethodInfo m, object arg, bool hasArg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length > 0)
			{
				args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					Type pt = ps[i].ParameterType;
					object v = i == 0 && hasArg ? arg : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
					if (v != null && !pt.IsInstanceOfType(v) && v is IConvertible && (pt.IsPrimitive || pt.IsEnum))
					{
						try { v = pt.IsEnum ? Enum.ToObject(pt, v) : Convert.ChangeType(v, pt, CultureInfo.InvariantCulture); } catch (Exception) { }
					}
					if (v == null && pt.IsValueType) v = Activator.CreateInstance(pt);
					args[i] = v;
				}
			}
			return Invoke(target, m, args);
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": " + e.Message); }
			return null;
		}

		// The engine's own messages are called only when the parameter count fits.
		static MethodInfo Exact(Type type, string name, int argc)
		{
			var key = (type, name, -1 - argc);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				m = Find(type, name, argc);
				methods[key] = m = m != null && m.GetParameters().Length == argc ? m : null;
			}
			return m;
		}

		internal static object Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = Exact(mb.GetType(), name, 0);
			return m == null ? null : Invoke(mb, m, null);
		}

		internal static void Message(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Exact(mb.GetType(), name, 1);
			if (m != null) Call(mb, m, arg, true);
		}

		// SendMessage and its kin, to the scripts of active objects, disabled ones too, as Unity does; a method that returns
		// IEnumerator is started as a coroutine.
		internal static void Send(GameObject go, string name, object value, bool hasArg, SendMessageOptions options, int mode)
		{
			List<GameObject> targets = new List<GameObject>();
			if (mode == 1) for (Transform t = go.transform; t != null; t = t.m_parent) targets.Add(t.m_go);
			else if (mode == 2) Gather(go, targets, true);
			else targets.Add(go);
			int n = 0;
			foreach (GameObject g in targets)
			{
				if (g.destroyed || !g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (ReferenceEquals(mb, null) || mb.destroyed) continue;
					MethodInfo m = Find(mb.GetType(), name, hasArg ? 1 : 0);
					if (m == null) continue;
					n++;
					IEnumerator e = Call(mb, m, value, hasArg) as IEnumerator;
					if (e != null) StartRoutine(mb, e, name);
				}
			}
			if (n == 0 && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Gather(GameObject go, List<GameObject> into, bool activeOnly)
		{
			if (activeOnly && !go.m_active) return;
			into.Add(go);
			foreach (Transform c in go.transform.children) Gather(c.m_go, into, activeOnly);
		}

		internal static List<Component> Collect(GameObject go, Type type, bool includeInactive, bool first)
		{
			List<Component> into = new List<Component>();
			if (!includeInactive && !go.activeInHierarchy) return into;
			List<GameObject> gos = new List<GameObject>();
			Gather(go, gos, !includeInactive);
			foreach (GameObject g in gos)
				foreach (Component c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) { into.Add(c); if (first) return into; }
			return into;
		}

		internal static T[] ToArray<T>(List<Component> l)
		{
			T[] a = new T[l.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
			return a;
		}

		internal static Object[] FindAll(Type type)
		{
			List<Object> l = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) l.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), l.Count);
			for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
			return (Object[])a;
		}

		// The object's subtree changed between active and inactive in the hierarchy.
		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (!go.inScene) return;
			List<GameObject> gos = new List<GameObject>();
			gos.Add(go);
			foreach (Transform c in go.transform.children) Gather(c.m_go, gos, true);
			foreach (GameObject g in gos)
				foreach (Component c in g.components.ToArray())
				{
					if (c is Animation && active && g.activeInHierarchy && !c.destroyed) ((Animation)c).Activated();
					MonoBehaviour mb = c as MonoBehaviour;
					if (ReferenceEquals(mb, null) || mb.destroyed) continue;
					if (!active) mb.Deactivate(true);
					else if (g.activeInHierarchy) mb.Activate();
				}
		}

		internal static void Start(MonoBehaviour mb)
		{
			mb.started = true;
			IEnumerator e = Message(mb, "Start") as IEnumerator;
			if (e != null) StartRoutine(mb, e, "Start");
		}

		internal static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (!mb.destroyed && mb.isOn && !mb.started) { any = true; Start(mb); }
				if (!any) return;
			}
		}

		internal static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.destroyed || !mb.isOn) continue;
				if (!mb.started) { Start(mb); if (mb.destroyed || !mb.isOn) continue; }
				Message(mb, message);
			}
		}

		internal static void Broadcast(string message, object arg, bool hasArg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.isOn) { if (hasArg) Message(mb, message, arg); else Message(mb, message); }
		}

		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!mb.m_go.inScene || !mb.m_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = mb, routine = routine, method = method };
			if (mb.routines == null) mb.routines = new List<Coroutine>();
			mb.routines.Add(c);
			Advance(c);
			if (!c.done) routines.Add(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.done) return;
			if (!more)
			{
				Finish(c);
				Coroutine next = c.waiter;
				if (next != null && !next.done && !next.owner.destroyed && next.owner.m_go.activeInHierarchy) Advance(next);
				return;
			}
			c.wait = c.routine.Current;
			if (c.wait is Coroutine) ((Coroutine)c.wait).waiter = c;
			c.frame = Time.frameCount;
			WaitForSeconds w = c.wait as WaitForSeconds;
			if (w != null) c.until = Time.now + w.m_Seconds;
		}

		internal static void Finish(Coroutine c)
		{
			c.done = true;
			if (c.owner.routines != null) c.owner.routines.Remove(c);
		}

		internal const int Fixed = 0, Update = 1, EndOfFrame = 2;

		internal static void ResumeRoutines(int phase)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.m_go.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c, phase)) Advance(c);
			}
			routines.RemoveAll(c => c.done);
		}

		static bool Ready(Coroutine c, int phase)
		{
			object y = c.wait;
			if (y is WaitForEndOfFrame) return phase == EndOfFrame;
			if (y is WaitForFixedUpdate) return phase == Fixed;
			if (phase != Update) return false;
			if (y is Coroutine) return ((Coroutine)y).done;
			if (y is WWW) return ((WWW)y).isDone;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			if (y is WaitForSeconds) return Due(c.until) && c.frame < Time.frameCount;
			return c.frame < Time.frameCount;
		}

		// Scheduled times allow for the rounding of float frame times.
		internal static bool Due(double time) { return Time.now + 1e-4 >= time; }

		internal static void CancelInvoke(MonoBehaviour mb, string name)
		{
			foreach (Invocation i in invokes) if (ReferenceEquals(i.mb, mb) && (name == null || i.name == name)) i.done = true;
			invokes.RemoveAll(i => i.done);
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.done || !Due(i.time)) continue;
				if (i.mb.destroyed) { i.done = true; continue; }
				if (i.rate < 0f) i.done = true;
				else i.time += i.rate > 0f ? i.rate : Time.deltaTime;
				if (!i.mb.m_go.activeInHierarchy) continue;
				MethodInfo m = Find(i.mb.GetType(), i.name, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
				else Call(i.mb, m, null, false);
			}
			invokes.RemoveAll(i => i.done);
		}

		internal static void RunDestroys()
		{
			for (int pass = 0; pass < 10 && pendingDestroy.Count > 0; pass++)
			{
				List<Pending> due = pendingDestroy.FindAll(p => Due(p.time));
				if (due.Count == 0) break;
				pendingDestroy.RemoveAll(p => Due(p.time));
				foreach (Pending p in due) DestroyNow(p.obj);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			GameObject go = o as GameObject;
			Component comp = o as Component;
			if (!ReferenceEquals(go, null))
			{
				List<GameObject> gos = new List<GameObject>();
				Gather(go, gos, false);
				foreach (GameObject g in gos) foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).Deactivate(true);
				foreach (GameObject g in gos) foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Message((MonoBehaviour)c, "OnDestroy");
				foreach (GameObject g in gos) MarkDestroyed(g);
				Transform p = go.transform.m_parent;
				if (p != null) p.children.Remove(go.transform);
			}
			else if (!ReferenceEquals(comp, null))
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
				MonoBehaviour mb = comp as MonoBehaviour;
				if (!ReferenceEquals(mb, null))
				{
					mb.Deactivate(true);
					if (mb.awoken) Message(mb, "OnDestroy");
				}
				comp.destroyed = true;
				comp.m_go.components.Remove(comp);
			}
			else o.destroyed = true;
		}

		static void MarkDestroyed(GameObject g)
		{
			g.destroyed = true;
			foreach (Component c in g.components)
			{
				c.destroyed = true;
				MonoBehaviour mb = c as MonoBehaviour;
				if (!ReferenceEquals(mb, null)) mb.StopAllCoroutines();
			}
		}

		internal static AsyncOperation LoadLevel(string name)
		{
			LevelLoad l = new LevelLoad { name = name, op = new AsyncOperation() };
			pendingLoads.Add(l);
			return l.op;
		}

		internal static void RunLoads()
		{
			foreach (LevelLoad l in pendingLoads.ToArray())
			{
				pendingLoads.Remove(l);
				foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.m_parent == null && !go.keep) DestroyNow(go);
				int index;
				// A level's index is the order in which its name was first loaded, counting from
				// 1: the first name gets 1, the next new name 2. Unity uses the scene's place in
				// the build list instead.
				if (!levels.TryGetValue(l.name, out index)) levels[l.name] = index = levels.Count + 1;
				Application.loadedLevelName = l.name;
				Application.loadedLevel = index;
				Debug.Log("Loaded level " + l.name + " (scenes are not written: it holds what the host makes)");
				if (EngineLoop.LevelLoading != null) EngineLoop.LevelLoading(l.name);
				Broadcast("OnLevelWasLoaded", index, true);
				l.op.isDone = true;
			}
		}

		internal static void Compact()
		{
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void Clear()
		{
			foreach (GameObject g in objects) MarkDestroyed(g);
			foreach (Coroutine c in routines) c.done = true;
			objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); pendingDestroy.Clear(); pendingLoads.Clear(); levels.Clear();
			Animation.withEvents.Clear();
		}

		// Instantiate: copies the tree and its components' fields; references inside the tree point at the copies.
		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (ReferenceEquals(src, null) && original is Component) src = ((Component)original).m_go;
			if (ReferenceEquals(src, null))
			{
				Object o = original.CloneShallow();
				o.name = original.name + "(Clone)";
				return o;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, null, map);
			copy.name = src.name + "(Clone)";
			copy.transform.lp = place ? position : src.transform.position;
			copy.transform.lr = place ? rotation : src.transform.rotation;
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map);
			List<GameObject> gos = new List<GameObject>();
			Gather(copy, gos, false);
			foreach (GameObject g in gos)
			{
				g.inScene = true;
				objects.Add(g);
				foreach (Component c in g.components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			}
			if (copy.activeInHierarchy) ActivationChanged(copy, true);
			return original is Component ? (Object)map[original] : copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
			g.m_active = src.m_active;
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.lp = src.transform.lp;
			g.transform.lr = src.transform.lr;
			g.transform.ls = src.transform.ls;
			if (parent != null) { g.transform.m_parent = parent; parent.children.Add(g.transform); }
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				if (c is Behaviour) ((Behaviour)n).m_enabled = ((Behaviour)c).m_enabled;
				map[c] = n;
			}
			foreach (Transform ch in src.transform.children) CopyTree(ch.m_go, g.transform, map);
			return g;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			// All instance fields of the component's own classes are copied, private and
			// [NonSerialized] ones included. Unity's Instantiate copies only serialized fields and
			// leaves the rest at their initial values.
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
			if (map.TryGetValue(v, out m)) return m;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				map[v] = a;
				if (!t.GetElementType().IsValueType && a.Rank == 1)
					for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				map[v] = l;
				foreach (object e in (IList)v) l.Add(CopyValue(e, map));
				return l;
			}
			// Dictionaries are copied entry by entry here. Unity does not serialize them, so its
			// clones do not carry their contents.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(t);
				map[v] = d;
				foreach (DictionaryEntry e in (IDictionary)v) d.Add(CopyValue(e.Key, map), CopyValue(e.Value, map));
				return d;
			}
			bool own = t.Assembly == typeof(Scene).Assembly && !(v is IDisposable) && !(v is YieldInstruction);
			if (t.IsClass && (own || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly))
			{
				object c = memberwise.Invoke(v, null);
				map[v] = c;
				CopyFields(v, c, t, map);
				return c;
			}
			return v;
		}
	}
}
