// Stand-in for the Unity player loop and scene loading: the control surface the start program and the tests drive (not Unity API):
//   Frame()                  one frame: pending Starts (none for a behaviour already being destroyed), Update, coroutines, LateUpdate, end-of-frame Destroys and level load; then Time advances by Time.deltaTime.
//   Reset(seed)              destroys every object as a level load would (OnDisable, OnDestroy), forgets it (a kept reference then compares equal to null), coroutine and pending load; Time, Input, Random (seeded), loadedLevelName, Screen.orientation, QuitRequested and the PlayerPrefs cache start afresh (SceneBuilder stays).
//   BeginScene(), EndScene() while a scene is built, AddComponent, SetActive and Instantiate defer Awake and OnEnable (inspector fields can still be set);
//                            EndScene runs the Awake of every active object, then OnEnable; Starts come at the next Frame, before the first Update.
//   SceneBuilder             set by the start program. LoadScene(name), and Application.LoadLevel/LoadLevelAsync at the end of the frame, destroy every object
//                            not kept by DontDestroyOnLoad, set loadedLevelName and call SceneBuilder(name) between BeginScene and EndScene.
//   CreatePrefab(name)       a root object outside the scene (not found, no messages). Parent children to it before adding their components. Instantiate copies it in.
//   SetMousePosition, SetMouseButton, SetTouches, SetKey, SubmitKeyboard: the device. Button and key Down/Up last for the next frame only.
//   QuitRequested            set by Application.Quit.   LastException: the last exception a script threw (it is logged and the frame goes on).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Collider> colliders = new List<Collider>();
		internal static List<Camera> cameras = new List<Camera>();
		internal static GameObject newOwner;
		static List<Object> destroyQueue = new List<Object>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		static int building;
		static string pendingLevel;
		static AsyncOperation pendingLoad;

		public static Action<string> SceneBuilder;
		public static bool QuitRequested;
		public static Exception LastException;

		public static void Reset(int seed = 0) {
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			foreach (GameObject go in objects) foreach (Object o in go.components.Append<Object>(go)) o.destroyed = true;
			objects.Clear(); colliders.Clear(); cameras.Clear(); destroyQueue.Clear(); coroutines.Clear();
			building = 0; pendingLevel = null; pendingLoad = null; QuitRequested = false; LastException = null;
			Time.frameCount = 0; Time.time = 0;
			Random.rng = new System.Random(seed);
			Input.Reset();
			PlayerPrefs.Forget();
			Application.loadedLevelName = "";
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		public static void Frame() {
			for (bool again = true; again; ) {
				again = false;
				foreach (MonoBehaviour mb in Behaviours())
					if (!mb.started && mb.awoken && mb.on && !mb.destroyed && !destroyQueue.Contains(mb) && mb.gameObject.activeInHierarchy) {
						mb.started = again = true;
						IEnumerator routine = Call(mb, "Start") as IEnumerator;
						if (routine != null) mb.StartCoroutine(routine);
					}
			}
			// Only Update and LateUpdate are broadcast here. FixedUpdate, OnGUI and physics
			// messages are never sent by this loop, unlike Unity's player loop, which calls them
			// each frame.
			Broadcast("Update");
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done || Object.Dead(co.owner) || !co.owner.gameObject.activeInHierarchy) co.done = true;
				else if (Ready(co)) Step(co);
			}
			coroutines.RemoveAll(co => co.done);
			Broadcast("LateUpdate");
			while (destroyQueue.Count > 0) {
				Object[] queue = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queue) DestroyNow(o);
			}
			if (pendingLevel != null) {
				string level = pendingLevel;
				AsyncOperation load = pendingLoad;
				pendingLevel = null; pendingLoad = null;
				LoadScene(level);
				load.isDone = true;
			}
			Input.EndFrame();
			Time.frameCount++;
			// Time.time is the frame count times Time.deltaTime, not time measured by a clock as
			// in Unity. A WaitForSeconds therefore ends after a fixed number of Frame calls,
			// however long those calls take.
			Time.time = Time.frameCount * Time.deltaTime;
		}

		public static void BeginScene() { building++; }
		public static void EndScene() {
			if (--building == 0) Activate(objects.ToArray());
		}
		public static void LoadScene(string name) {
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null && !go.keep && !go.prefab) DestroyNow(go);
			objects.RemoveAll(go => !InScene(go));
			Application.loadedLevelName = name;
			BeginScene();
			try { if (SceneBuilder != null) SceneBuilder(name); }
			finally { EndScene(); }
		}
		public static GameObject CreatePrefab(string name) {
			GameObject go = new GameObject(name);
			go.prefab = true;
			return go;
		}

		public static void SetMousePosition(float x, float y) { Input.mouse = new Vector3(x, y, 0); }
		public static void SetMouseButton(int button, bool pressed) { Input.SetButton(button, pressed); }
		public static void SetTouches(params Vector2[] positions) { Input.touchList = positions.Select(p => new Touch { position = p }).ToArray(); }
		public static void SetKey(KeyCode key, bool pressed) { Input.SetKey(key, pressed); }
		public static bool SubmitKeyboard(string text) {
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.current;
			if (keyboard == null) return false;
			keyboard.text = text;
			keyboard.done = true;
			TouchScreenKeyboard.current = null;
			return true;
		}

		internal static AsyncOperation RequestLevel(string name) {
			pendingLevel = name;
			return pendingLoad = new AsyncOperation();
		}

		internal static bool InScene(GameObject go) {
			if (go.destroyed) return false;
			Transform t = go.transform;
			while (t.parent != null) t = t.parent;
			return !t.gameObject.prefab;
		}
		internal static IEnumerable<GameObject> SceneObjects() { return objects.ToArray().Where(InScene); }
		static List<MonoBehaviour> Behaviours() {
			return SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}
		static void Broadcast(string message) {
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.on && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message);
		}

		internal static Component Create(GameObject owner, Type type) {
			newOwner = owner;
			try { return (Component)Activator.CreateInstance(type, true); }
			finally { newOwner = null; }
		}
		internal static Component AddComponent(GameObject go, Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(r.m_Type0) == null) AddComponent(go, r.m_Type0);
			Component c = Create(go, type);
			Register(c);
			if (c is MonoBehaviour) Activate(new[] { (MonoBehaviour)c });
			return c;
		}
		static void Register(Component c) {
			c.gameObject.components.Add(c);
			if (c is Collider) colliders.Add((Collider)c);
			if (c is Camera) cameras.Add((Camera)c);
		}

		static IEnumerable<GameObject> Tree(GameObject go) {
			yield return go;
			foreach (Transform child in go.transform.children.ToArray())
				foreach (GameObject g in Tree(child.gameObject)) yield return g;
		}
		static void Activate(IEnumerable<GameObject> gos) {
			Activate(gos.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList());
		}
		static void Activate(IList<MonoBehaviour> mbs) {
			if (building > 0) return;
			foreach (MonoBehaviour mb in mbs)
				if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy && InScene(mb.gameObject)) {
					mb.awoken = true;
					Call(mb, "Awake");
				}
			foreach (MonoBehaviour mb in mbs) Sync(mb);
		}
		// Sends OnEnable or OnDisable when the behaviour's live state no longer matches what it was told.
		internal static void Sync(MonoBehaviour mb) {
			if (building > 0) return;
			bool live = mb.awoken && mb.on && !mb.destroyed && mb.gameObject.activeInHierarchy && InScene(mb.gameObject);
			if (live == mb.enableSent) return;
			mb.enableSent = live;
			Call(mb, live ? "OnEnable" : "OnDisable");
		}
		internal static void ActiveChanged(GameObject go) {
			if (go.activeInHierarchy) Activate(Tree(go).ToArray());
			else foreach (GameObject g in Tree(go).ToArray())
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray()) {
					Sync(mb);
					StopCoroutines(mb);
				}
		}

		internal static void QueueDestroy(Object o) {
			if (!Object.Dead(o) && !destroyQueue.Contains(o)) destroyQueue.Add(o);
		}
		static void DestroyNow(Object o) {
			// Asking to destroy a Transform does nothing here, and nothing is logged. Unity also
			// refuses to destroy a Transform, but it logs an error.
			if (Object.Dead(o) || o is Transform) return;
			GameObject go = o as GameObject;
			Component[] parts = go != null ? Tree(go).SelectMany(g => g.components).ToArray() : o is Component ? new[] { (Component)o } : new Component[0];
			foreach (MonoBehaviour mb in parts.OfType<MonoBehaviour>())
				if (mb.enableSent) {
					mb.enableSent = false;
					Call(mb, "OnDisable");
				}
			foreach (MonoBehaviour mb in parts.OfType<MonoBehaviour>())
				if (mb.awoken) Call(mb, "OnDestroy");
			foreach (Component c in parts) {
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				if (c is Collider) colliders.Remove((Collider)c);
				if (c is Camera) cameras.Remove((Camera)c);
			}
			if (go != null) {
				foreach (GameObject g in Tree(go).ToArray()) {
					g.destroyed = true;
					objects.Remove(g);
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			o.destroyed = true;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			var pairs = new List<Component>();
			GameObject copy = CopyTree(source, null, map, pairs);
			copy.name = source.name + "(Clone)";
			for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			Activate(Tree(copy).ToArray());
			return map[original];
		}
		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> pairs) {
			GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			copy.self = source.self;
			map[source] = copy;
			map[source.transform] = copy.transform;
			Transform t = copy.transform, s = source.transform;
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			t.SetParent(parent, false);
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				Component d = Create(copy, c.GetType());
				Register(d);
				map[c] = d;
				pairs.Add(c); pairs.Add(d);
			}
			foreach (Transform child in s.children) CopyTree(child.gameObject, t, map, pairs);
			return copy;
		}
		// Copies what the engine would serialize: the fields of the stand-in's own types, the public fields of game types that hold
		// values, strings, engine objects or arrays and lists of them; references into the copied hierarchy point at the copies.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour) ((Behaviour)to).on = ((Behaviour)from).on;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((t.Assembly == typeof(Engine).Assembly || f.IsPublic && Serialized(f.FieldType)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
						f.SetValue(to, Remap(f.GetValue(from), map));
		}
		static bool Serialized(Type t) {
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Engine).Assembly
				|| t.IsDefined(typeof(SerializableAttribute), false);
		}
		static object Remap(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (!ReferenceEquals(o, null)) return map.TryGetValue(o, out Object m) ? m : o;
			if (value is Array) {
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			if (value is IList && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			// A value of a Serializable class is returned as the same reference, so the original
			// and the copy share one instance. Unity serializes such values inline and gives the
			// clone its own copy.
			return value;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			Step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner) {
			foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
		}
		static bool Ready(Coroutine co) {
			if (co.wait is AsyncOperation) return ((AsyncOperation)co.wait).isDone;
			if (co.wait is Coroutine) return ((Coroutine)co.wait).done;
			return Time.frameCount > co.frame && Time.time >= co.until - 1e-4f;
		}
		static void Step(Coroutine co) {
			try {
				if (!co.routine.MoveNext()) { co.done = true; return; }
			} catch (Exception e) {
				Report(e);
				co.done = true;
				return;
			}
			object current = co.routine.Current;
			if (current is IEnumerator) current = StartCoroutine(co.owner, (IEnumerator)current);
			co.wait = current;
			co.frame = Time.frameCount;
			co.until = current is WaitForSeconds ? Time.time + ((WaitForSeconds)current).seconds : 0;
		}

		// Finds a message by name on the most derived class that declares it, private ones too.
		static MethodInfo[] Lookup(Type type, string name) {
			MethodInfo[] found;
			if (methods.TryGetValue((type, name), out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found.Length == 0; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
			return methods[(type, name)] = found;
		}
		static object Call(MonoBehaviour mb, string message) {
			MethodInfo m = Lookup(mb.GetType(), message).FirstOrDefault(x => x.GetParameters().Length == 0);
			return m == null ? null : Invoke(m, mb, null);
		}
		static object Invoke(MethodInfo m, object target, object[] args) {
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}
		static void Report(Exception e) {
			LastException = e;
			Console.WriteLine("Exception: " + e);
		}
		internal static void Send(GameObject go, string message, object value, bool hasValue, SendMessageOptions options, bool broadcast) {
			bool received = false;
			MonoBehaviour[] targets = broadcast ? go.GetComponentsInChildren<MonoBehaviour>() : go.activeInHierarchy ? go.GetComponents<MonoBehaviour>() : new MonoBehaviour[0];
			foreach (MonoBehaviour mb in targets) {
				MethodInfo[] found = Lookup(mb.GetType(), message);
				MethodInfo m = hasValue ? found.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value))) : null;
				if (m != null) Invoke(m, mb, new[] { value });
				else if ((m = found.FirstOrDefault(x => x.GetParameters().Length == 0)) != null) Invoke(m, mb, null);
				received |= m != null;
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + message + " has no receiver!");
		}
	}
}
