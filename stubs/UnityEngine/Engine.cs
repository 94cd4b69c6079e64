// Stand-in for Unity's player loop: objects, behaviour messages, coroutines, destruction, Instantiate, scenes; EngineHost is the host's handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string PersistentDataPath;
		public const float FrameStep = 1f / 30;

		public static void RegisterScene(int index, string name, Action build) { Engine.scenes.Add(new Engine.Scene { index = index, name = name, build = build }); }
		public static void LoadFirstScene() { Application.LoadLevel(0); Engine.LoadPending(); }
		public static void Step() { Engine.Step(); }
		// an object kept out of the scene, as a prefab that a scene refers to: its behaviours wake only in its copies
		public static GameObject Prefab(string name) { return new GameObject(name, true); }
		// one frame with the finger in that phase at that screen point: Input answers it during the frame
		public static void Touch(TouchPhase phase, Vector2 position)
		{
			Input.touch = new UnityEngine.Touch { phase = phase, position = position };
			Engine.Step();
			Input.touch = null;
		}
		// steps the frames of that many seconds, paced in real time so that network replies and downloads keep up
		public static void Run(float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (int i = 1; i <= Math.Round(seconds / FrameStep); i++)
			{
				Engine.Step();
				int ahead = (int)(i * FrameStep * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
			}
		}
	}

	internal static class Engine
	{
		internal class Scene { public int index; public string name; public Action build; }
		internal class PendingLevel { public Scene scene; public AsyncOperation op = new AsyncOperation(); }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Scene> scenes = new List<Scene>();
		internal static int level = -1;
		internal static string levelName = "";
		internal static PendingLevel pendingLevel;
		static List<Object> doomed = new List<Object>();
		static Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		// ---- messages ----
		static MethodInfo[] Methods(Type type, string name)
		{
			if (!methods.TryGetValue((type, name), out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1));
				methods[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		static MethodInfo Method(MonoBehaviour mb, string name, object value, bool withValue)
		{
			MethodInfo[] ms = Methods(mb.GetType(), name);
			return ms.FirstOrDefault(m => m.GetParameters().Length == (withValue ? 1 : 0) && (!withValue || value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				?? ms.FirstOrDefault(m => m.GetParameters().Length == (withValue ? 0 : 1));
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object value)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object arg = ps.Length == 1 && value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value;
				return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			return null;
		}

		internal static object Call(MonoBehaviour mb, string name, object value, bool withValue)
		{
			MethodInfo m = Method(mb, name, value, withValue);
			return m == null ? null : Invoke(mb, m, value);
		}

		// a message as Unity sends it: a method returning IEnumerator runs as a coroutine
		static bool Message(MonoBehaviour mb, string name, object value = null, bool withValue = false)
		{
			MethodInfo m = Method(mb, name, value, withValue);
			if (m == null) return false;
			if (Invoke(mb, m, value) is IEnumerator e) StartCoroutine(mb, e, null);
			return true;
		}

		internal static void Send(IEnumerable<GameObject> gos, string name, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject g in gos.ToList())
				if (g.activeInHierarchy)
					foreach (MonoBehaviour mb in g.comps.OfType<MonoBehaviour>().ToList())
						if (!mb.destroyed) any |= Message(mb, name, value, value != null);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// Awake, OnEnable and OnDisable for every behaviour under go whose active-and-enabled state changed
		internal static void Refresh(GameObject go)
		{
			if (go.asset || go.destroyed) return;
			foreach (MonoBehaviour mb in go.comps.OfType<MonoBehaviour>().ToList())
			{
				if (mb.destroyed) continue;
				if (!mb.awoken && go.activeInHierarchy) { mb.awoken = true; Message(mb, "Awake"); }
				bool want = go.activeInHierarchy && mb.on && !mb.destroyed;
				if (want != mb.live) { mb.live = want; Message(mb, want ? "OnEnable" : "OnDisable"); }
				if (!go.activeInHierarchy) StopCoroutines(mb, null);
			}
			foreach (Transform t in go.transform.children.ToList()) Refresh(t.go);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, method = method, routine = routine };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb, string method)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)mb && (method == null || co.method == method)) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			co.wait = null;
			co.frame = Time.frameCount;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e) { Debug.LogError(e); co.done = true; return; }
			co.wait = co.routine.Current;
			if (co.wait is WaitForSeconds w) co.until = Time.time + w.seconds;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || co.owner.destroyed) { co.done = true; continue; }
				object w = co.wait;
				bool ready = endOfFrame ? w is WaitForEndOfFrame
					: w is WaitForEndOfFrame ? false
					: w is WaitForSeconds ? Time.time >= co.until
					: w is WWW www ? www.isDone
					: w is AsyncOperation op ? op.isDone
					: w is Coroutine c ? c.done
					: co.frame < Time.frameCount;
				if (ready) Advance(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		// ---- the frame ----
		static List<MonoBehaviour> Live() { return objects.ToList().SelectMany(g => g.comps.OfType<MonoBehaviour>()).Where(mb => mb.live).ToList(); }

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in Live())
			{
				if (!mb.live || mb.destroyed) continue;
				if (!mb.started) { mb.started = true; Message(mb, "Start"); if (!mb.live || mb.destroyed) continue; }
				if (message != null) Message(mb, message);
			}
		}

		internal static void Step()
		{
			Time.frameCount++;
			Time.deltaTime = EngineHost.FrameStep;
			Time.time += Time.deltaTime;
			// Each frame adds the fixed FrameStep here instead of reading the wall clock, so
			// realtimeSinceStartup follows the simulated time in this stub, while Unity's value
			// keeps counting real time.
			Time.realtimeSinceStartup += EngineHost.FrameStep;
			Each(null);
			// FixedUpdate runs exactly once per Step in this stub, while Unity runs it on its own
			// fixed timestep, zero or more times in a frame depending on how much time has passed.
			Each("FixedUpdate");
			Triggers();
			Each("Update");
			RunCoroutines(false);
			foreach (Animation a in Find(typeof(Animation), false)) if (a.enabled) a.Tick();
			Each("LateUpdate");
			RunCoroutines(true);
			foreach (Object o in doomed.ToList()) Kill(o);
			doomed.Clear();
			LoadPending();
		}

		// ---- triggers: a character controller's object hears OnTriggerEnter, Stay and Exit of the trigger boxes it overlaps ----
		static HashSet<(CharacterController, BoxCollider)> inside = new HashSet<(CharacterController, BoxCollider)>();

		static void Triggers()
		{
			// Only enabled trigger BoxColliders are checked, and only against enabled
			// CharacterControllers. Unity also reports triggers for other collider shapes and for
			// rigidbodies.
			var boxes = Find(typeof(BoxCollider), false).Cast<BoxCollider>().Where(b => b.enabled && b.isTrigger).ToList();
			var now = new HashSet<(CharacterController, BoxCollider)>();
			foreach (CharacterController cc in Find(typeof(CharacterController), false))
				if (cc.enabled)
					foreach (BoxCollider b in boxes)
						if (b.gameObject != cc.gameObject && b.bounds.Intersects(cc.bounds)) now.Add((cc, b));
			// Enter, Stay and Exit reach only the controller's object in this stub. Unity also
			// sends them to the object that carries the trigger collider.
			foreach (var p in inside.ToList())
				if (!now.Contains(p) && !p.Item1.destroyed) Send(new[] { p.Item1.gameObject }, "OnTriggerExit", p.Item2, SendMessageOptions.DontRequireReceiver);
			foreach (var p in now.ToList())
				if (!p.Item2.destroyed && !p.Item1.destroyed)
					Send(new[] { p.Item1.gameObject }, inside.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter", p.Item2, SendMessageOptions.DontRequireReceiver);
			inside = now;
		}

		// ---- destruction ----
		internal static void Destroy(Object o, bool now)
		{
			if (o == null) return;
			if (now) Kill(o); else if (!doomed.Contains(o)) doomed.Add(o);
		}

		static void Kill(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				List<GameObject> tree = go.Tree(true).ToList();
				foreach (GameObject g in tree)
					foreach (Component c in g.comps.ToList()) Kill(c);
				foreach (GameObject g in tree) { g.destroyed = g.transform.destroyed = true; objects.Remove(g); }
				go.transform.parentT?.children.Remove(go.transform);
			}
			else if (o is Transform) { }
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.live) { mb.live = false; Message(mb, "OnDisable"); }
					if (mb.awoken) Message(mb, "OnDestroy");
					StopCoroutines(mb, null);
				}
				c.destroyed = true;
				c.go.comps.Remove(c);
			}
			else o.destroyed = true;
		}

		// ---- queries ----
		internal static Object[] Find(Type type, bool includeInactive)
		{
			IEnumerable<GameObject> gos = objects.Where(g => includeInactive || g.activeInHierarchy);
			IEnumerable<Object> found = type.IsAssignableFrom(typeof(GameObject)) ? gos.Cast<Object>() : Enumerable.Empty<Object>();
			found = found.Concat(gos.SelectMany(g => g.comps).Where(c => type.IsInstanceOfType(c)));
			Object[] all = found.ToArray();
			var result = (Object[])Array.CreateInstance(type, all.Length);
			Array.Copy(all, result, all.Length);
			return result;
		}

		internal static GameObject FindGameObject(string path)
		{
			string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in objects.Where(g => g.name == parts[0] && (!path.StartsWith("/") || g.transform.parentT == null)).OrderBy(g => g.transform.parentT != null))
			{
				GameObject found = parts.Length == 1 ? g : g.transform.Find(parts[1])?.go;
				if (found != null && found.activeInHierarchy) return found;
			}
			return null;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			copy.transform.position = src.transform.position;
			copy.transform.rotation = src.transform.rotation;
			foreach (var pair in map.ToList())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			Refresh(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, self = src.self };
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			foreach (Component c in src.comps.Skip(1)) map[c] = g.Add(c.GetType());
			foreach (Transform t in src.transform.children)
			{
				Transform ct = CopyTree(t.go, map).transform;
				ct.parentT = g.transform;
				g.transform.children.Add(ct);
			}
			return g;
		}

		static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour b) ((Behaviour)dst).on = b.on;
			for (Type t = src.GetType(); t != null && !bases.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool engine = t.Assembly == typeof(Object).Assembly;
					if (!engine && (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serialized(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
		}

		static bool Copied(Type t) { return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"); }

		static bool Serialized(Type t)
		{
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Copied(t);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case string _: return v;
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in l) nl.Add(CopyValue(e, map));
					return nl;
			}
			Type t = v.GetType();
			if (t.IsValueType || !Copied(t)) return v;
			object n = Activator.CreateInstance(t, true);
			CopyFields(v, n, map);
			return n;
		}

		// ---- scenes ----
		internal static AsyncOperation LoadLevel(int index, string name)
		{
			Scene s = scenes.FirstOrDefault(x => name == null ? x.index == index : x.name == name);
			if (s == null) { Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings."); return null; }
			pendingLevel = new PendingLevel { scene = s };
			return pendingLevel.op;
		}

		internal static void LoadPending()
		{
			PendingLevel p = pendingLevel;
			if (p == null) return;
			// a root that is not kept goes with all its children, kept ones too
			foreach (GameObject g in objects.Where(g => g.transform.parentT == null && !g.keep).ToList()) Kill(g);
			level = p.scene.index;
			levelName = p.scene.name;
			p.scene.build();
			pendingLevel = null;
			p.op.done = true;
		}
	}
}
