// Stand-in for the Unity engine (UnityEngine): the engine's own work each frame. The public members
// of Engine are the stand-in's own, not the engine's: the start and the tests use them to register
// scenes and prefabs, feed device input and run the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// ---- The stand-in's own controls ----
		/// <summary>The fixed step of every frame, in seconds.</summary>
		public static float deltaTime = 1f / 60f;
		/// <summary>The scenes in build order; their index is Application.loadedLevel.</summary>
		public static string[] scenes = new string[0];
		/// <summary>Builds a scene's objects by name, as the scene file would.</summary>
		public static Action<string> buildScene;
		/// <summary>Builds the prefab behind a Resources.Load path, or gives null.</summary>
		public static Func<string, GameObject> buildPrefab;
		public static Vector3 mousePosition;
		public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static int screenWidth = 1920, screenHeight = 1080;
		public static float screenDpi = 320;
		public static string persistentDataPath = "savedata/files", temporaryCachePath = "savedata/cache";
		public static bool quit;
		/// <summary>The touch keyboard opened last, which the start types into.</summary>
		public static TouchScreenKeyboard keyboard;
		/// <summary>The objects at the top of the scene.</summary>
		public static readonly List<GameObject> roots = new List<GameObject>();
		/// <summary>How many exceptions the scripts have thrown.</summary>
		public static int errors;

		/// <summary>Forgets every object, time and setting read so far, for a new start.</summary>
		public static void Reset()
		{
			roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
			prefabs.Clear(); contacts.Clear(); keysDown.Clear();
			frame = 0; time = 0; loadedLevel = -1; pendingLevel = null; quit = false; errors = 0;
			keyboard = null; mousePosition = Vector3.zero;
			PlayerPrefs.values = null;
		}

		/// <summary>
		/// Runs one frame: Start of the new scripts (as the engine does before their first physics step),
		/// collider messages, Update, coroutines, Invoke, end-of-frame coroutines, then the Destroys and
		/// a pending scene load.
		/// </summary>
		public static void Step()
		{
			frame++;
			time += deltaTime;
			for (int i = 0; i < behaviours.Count; i++) {
				MonoBehaviour b = behaviours[i];
				if (!b.started && Live(b)) { b.started = true; Call(b, "Start"); }
			}
			PhysicsStep();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && Live(b)) Call(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (Ready(c)) Resume(c);
			foreach (var inv in invokes.ToArray()) {
				if (time + 1e-6 < inv.at) continue;
				invokes.Remove(inv);
				if (!inv.owner.destroyed) Call(inv.owner, inv.method);
			}
			foreach (Coroutine c in coroutines.ToArray())
				if (c.waitingOn is WaitForEndOfFrame && Alive(c)) Resume(c);
			keysDown.Clear();
			while (toDestroy.Count > 0) {
				Object[] list = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			if (pendingLevel != null) LoadPending();
		}

		// ---- The engine's work ----
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		internal static int frame, loadedLevel = -1;
		internal static double time;
		internal static bool building;
		internal static string pendingLevel;

		static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

		internal static void EnableScript(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		/// <summary>Wakes the scripts of an object that has become active, and of its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) EnableScript(mb);
			foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

		/// <summary>Called while an active object is about to become inactive: OnDisable, and its coroutines end.</summary>
		internal static void Deactivate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.enabled && mb.awoken) Call(mb, "OnDisable");
			foreach (Coroutine c in coroutines.Where(c => c.owner.gameObject == go).ToArray()) { c.done = true; coroutines.Remove(c); }
			foreach (Transform child in go.transform.children.ToArray()) Deactivate(child.gameObject);
		}

		/// <summary>Calls a method by name, private ones too, with one argument or none; null when there is none.</summary>
		internal static object Call(Component target, string name, object arg = null, bool withArg = false)
		{
			MethodInfo m = Method(target.GetType(), name, withArg);
			if (m == null) return null;
			try {
				return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		static MethodInfo Method(Type type, string name, bool withArg)
		{
			if (methods.TryGetValue((type, name, withArg), out MethodInfo found)) return found;
			var candidates = new List<MethodInfo>();
			for (Type t = type; t != null; t = t.BaseType)
				candidates.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1));
			found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArg ? 1 : 0)) ?? candidates.FirstOrDefault();
			return methods[(type, name, withArg)] = found;
		}

		internal static void Report(Exception e)
		{
			errors++;
			Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace?.Split('\n').FirstOrDefault());
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			var c = new Coroutine { routine = routine, owner = owner };
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		static bool Alive(Coroutine c)
		{
			if (c.done) return false;
			if (!c.owner.destroyed && c.owner.gameObject.activeInHierarchy) return true;
			c.done = true;
			coroutines.Remove(c);
			return false;
		}

		static bool Ready(Coroutine c)
		{
			if (!Alive(c)) return false;
			switch (c.waitingOn) {
			case WaitForSeconds _: return time + 1e-6 >= c.until;
			case WaitForEndOfFrame _: return false;
			// The stand-in's frames wait for the answer, so a download is done by the next frame.
			case WWW www: www.Wait(); return true;
			case Coroutine inner: return inner.done;
			default: return frame > c.sinceFrame;
			}
		}

		static void Resume(Coroutine c)
		{
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Report(e);
				more = false;
			}
			if (!more) {
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			c.waitingOn = c.routine.Current;
			c.sinceFrame = frame;
			if (c.waitingOn is WaitForSeconds w) c.until = (float)(time + w.seconds);
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, time + delay));

		internal static void Destroy(Object obj)
		{
			if (obj is GameObject || obj is Component) toDestroy.Add(obj);
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go) {
				Deactivate(go);
				go.transform.Detach();
				MarkDestroyed(go);
			} else if (o is Component c) {
				if (c is MonoBehaviour mb && mb.enabled && mb.awoken && c.gameObject.activeInHierarchy) Call(mb, "OnDisable");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour b) behaviours.Remove(b);
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) {
				c.destroyed = true;
				if (c is MonoBehaviour b) behaviours.Remove(b);
			}
			foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
		}

		/// <summary>Swaps the scene: every root not kept by DontDestroyOnLoad goes, and the named scene is built.</summary>
		static void LoadPending()
		{
			string name = pendingLevel;
			pendingLevel = null;
			foreach (GameObject root in roots.ToArray()) if (!root.keep) DestroyNow(root);
			loadedLevel = Array.IndexOf(scenes, name);
			var before = new HashSet<GameObject>(roots);
			building = true;
			try {
				buildScene(name);
			} finally {
				building = false;
			}
			foreach (GameObject root in roots.ToArray()) if (!before.Contains(root)) Activate(root);
		}

		internal static GameObject LoadPrefab(string path)
		{
			if (prefabs.TryGetValue(path, out GameObject prefab)) return prefab;
			bool was = building;
			building = true;
			prefab = buildPrefab?.Invoke(path);
			building = was;
			if (prefab != null) {
				roots.Remove(prefab);
				prefab.asset = true;
			}
			return prefabs[path] = prefab;
		}

		internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			bool was = building;
			building = true;
			GameObject copy = Clone(original, null);
			building = was;
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (!building) Activate(copy);
			return copy;
		}

		static GameObject Clone(GameObject source, Transform parent)
		{
			var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
			if (parent != null) go.transform.parent = parent;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform)) go.components.Add(c.CloneTo(go));
			foreach (Transform child in source.transform.children) Clone(child.gameObject, go.transform);
			return go;
		}

		// ---- Collider messages ----
		static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

		/// <summary>The enabled components of a type on active objects, in the order of the hierarchy.</summary>
		internal static List<T> Enabled<T>() where T : Behaviour
		{
			var found = new List<T>();
			void Walk(Transform t)
			{
				if (!t.gameObject.activeInHierarchy) return;
				found.AddRange(t.gameObject.components.OfType<T>().Where(c => c.enabled));
				foreach (Transform child in t.children) Walk(child);
			}
			foreach (GameObject root in roots.ToArray()) Walk(root.transform);
			return found;
		}

		/// <summary>
		/// Overlapping colliders with a Rigidbody on either side send OnTriggerEnter/Stay/Exit where one
		/// is a trigger, else OnCollisionEnter once per new contact.
		/// </summary>
		static void PhysicsStep()
		{
			List<Collider> cols = Enabled<Collider>();
			var bounds = cols.Select(c => c.WorldBounds()).ToArray();
			var now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || ra == rb || !Overlap(bounds[i], bounds[j])) continue;
					if (a.id > b.id) (a, b) = (b, a);
					bool trigger = a.isTrigger || b.isTrigger, isNew = !contacts.ContainsKey((a, b));
					now[(a, b)] = trigger;
					if (trigger) {
						string msg = isNew ? "OnTriggerEnter" : "OnTriggerStay";
						Notify(a, msg, b);
						Notify(b, msg, a);
					} else if (isNew) {
						Notify(a, "OnCollisionEnter", new Collision(b));
						Notify(b, "OnCollisionEnter", new Collision(a));
					}
				}
			}
			foreach (var pair in contacts) {
				if (!pair.Value || now.ContainsKey(pair.Key) || pair.Key.Item1.destroyed || pair.Key.Item2.destroyed) continue;
				Notify(pair.Key.Item1, "OnTriggerExit", pair.Key.Item2);
				Notify(pair.Key.Item2, "OnTriggerExit", pair.Key.Item1);
			}
			contacts = now;
		}

		static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
			a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y &&
			a.min.z <= b.max.z && b.min.z <= a.max.z;

		static void Notify(Collider c, string message, object arg)
		{
			c.gameObject.SendMessage(message, arg);
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage(message, arg);
		}
	}
}
