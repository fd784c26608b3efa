// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and the coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		internal static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool deadA = Dead(a), deadB = Dead(b);
			return deadA || deadB ? deadA && deadB : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null) go.keep = true;
		}
		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy) {
					if (type.IsInstanceOfType(go)) found.Add(go);
					found.AddRange(go.components.Where(type.IsInstanceOfType));
				}
			return found.ToArray();
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool self = true, keep, prefab;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			tag = "Untagged";
			transform = (Transform)Engine.Create(this, typeof(Transform));
			components.Add(transform);
			Engine.objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Accepts any string in this stub, unlike Unity, which throws when setting a tag that is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; }
		/// <summary>
		/// Accepts any int in this stub, unlike Unity, which logs an error for a layer outside 0 to
		/// 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (self == value) return;
			self = value;
			Engine.ActiveChanged(this);
		}

		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() where T : Component { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() where T : Component {
			var found = new List<T>();
			Collect(found);
			return found.ToArray();
		}
		void Collect<T>(List<T> found) {
			if (!activeInHierarchy) return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Collect(found);
		}

		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options, false); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options, false); }
		public void BroadcastMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, true); }
		public void BroadcastMessage(string methodName, object parameter) { Engine.Send(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, true); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options, true); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Engine.Send(this, methodName, parameter, true, options, true); }

		public Camera camera { get { return GetComponent<Camera>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public static GameObject Find(string name) {
			bool rooted = name.StartsWith("/");
			string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) continue;
				Transform t = go.transform;
				int i = parts.Length - 1;
				for (; i >= 0 && t != null && t.gameObject.name == parts[i]; i--) t = t.parent;
				if (i < 0 && (!rooted || t == null)) return go;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.SceneObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}
	}

	public class Component : Object {
		public Component() {
			gameObject = Engine.newOwner;
			Engine.newOwner = null;
		}

		public GameObject gameObject { get; private set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, parameter, options); }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
	}

	public class Behaviour : Component {
		internal bool on = true;
		public bool enabled {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				if (this is MonoBehaviour) Engine.Sync((MonoBehaviour)this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, enableSent;

		public bool useGUILayout { get; set; }
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object wait;
		internal int frame;
		internal float until;
	}
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}
}
