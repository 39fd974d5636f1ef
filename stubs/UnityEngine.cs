// Stand-in for the Unity engine (UnityEngine and UnityEngine.SceneManagement): only the members that
// src/ calls, plus host-only members, marked so, with which a start program runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }

		/// <summary>
		/// A destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Copies a game object's hierarchy with the public fields of its components; references
		/// into the copied hierarchy point at the copies. Other objects are copied shallowly.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object {
			if (!(original is GameObject) && !(original is Component)) return (T) ((Object) original).MemberwiseClone();
			var map = new Dictionary<Object, Object>();
			Copy((original as GameObject ?? ((Component) (Object) original).gameObject).transform, null, map);
			foreach (var pair in map) {
				if (!(pair.Key is Component)) continue;
				// Only public instance fields are copied, and arrays and serializable objects such
				// as Anim stay shared. Unity, by contrast, also copies serialized private fields
				// and gives each copy its own arrays.
				foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					object value = f.GetValue(pair.Key);
					f.SetValue(pair.Value, value is Object o && map.ContainsKey(o) ? map[o] : value);
				}
				if (pair.Value is Renderer r) r.material = Instantiate(r.material);
			}
			return (T) map[original];
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object copy = Instantiate(original);
			Transform t = (copy as GameObject)?.transform ?? ((Component) copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		static void Copy(Transform from, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(from.name) { layer = from.gameObject.layer, activeSelf = from.gameObject.activeSelf };
			go.transform.SetParent(parent, false);
			map[from.gameObject] = go;
			map[from] = go.transform;
			foreach (Component c in from.gameObject.components) {
				if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
			}
			foreach (Transform child in from) Copy(child, go.transform, map);
		}

		public static void Destroy(Object obj) {
			if (obj == null) return;
			// The object counts as null at once, unlike Unity, whose Destroy takes effect only
			// after the current frame's update loop.
			obj.destroyed = true;
			if (!(obj is GameObject go)) return;
			foreach (Transform child in go.transform) Destroy(child.gameObject);
			foreach (Component c in go.components) c.destroyed = true;
			go.transform.SetParent(null, false);
		}

		public static void DestroyImmediate(Object obj) { Destroy(obj); }

		/// <summary>
		/// Host-only: the live components of type T on active objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Component {
			// Results come in creation order, whereas Unity promises no order.
			return Component.all.OfType<T>().Where(c => !c.destroyed && c.gameObject.activeInHierarchy).ToArray();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public Transform transform { get; }
		public int layer;
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "New Game Object") {
			this.name = name;
			transform = AddComponent<Transform>();
		}

		/// <summary>
		/// This only sets the flag, unlike Unity, which also calls OnEnable or OnDisable.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T) AddComponent(typeof(T)); }

		internal Component AddComponent(Type type) {
			Component c = (Component) Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Component.all.Add(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
	}

	public class Component : Object {
		internal static List<Component> all = new List<Component>();
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public int childCount => children.Count;
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Vector3 position {
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 forward => rotation * Vector3.forward;

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
			}
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 v = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			return parent == null ? v : parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}

		public void Rotate(float x, float y, float z, Space relativeTo) {
			Quaternion q = Quaternion.Euler(x, y, z);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine co = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(co);
			Engine.Resume(co);
			return co;
		}

		/// <summary>
		/// Calls a message method by name, as the engine does; an exception is logged, not thrown.
		/// </summary>
		internal object Call(string method, params object[] args) {
			try {
				return GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
				return null;
			}
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float wakeTime;
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// Host-only: the engine's frame loop.
	/// </summary>
	public static class Engine {
		internal static List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>
		/// Runs one frame: Awake and Start in creation order, FixedUpdate, physics and triggers,
		/// Update, coroutines, tweens, then a pending scene load.
		/// </summary>
		public static void Step() {
			Time.frameCount++;
			Component.all.RemoveAll(c => c.destroyed);
			// Awake waits for the next Step here, unlike Unity, which calls it as soon as a
			// component on an active object is added or instantiated.
			foreach (MonoBehaviour b in Live()) {
				if (!b.awoken) {
					b.awoken = true;
					b.Call("Awake");
				}
			}
			foreach (MonoBehaviour b in Live()) {
				if (!b.started) {
					b.started = true;
					if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
			}
			// FixedUpdate runs exactly once per frame here, unlike Unity's separate fixed
			// timestep, which may run it zero or several times in a frame.
			foreach (MonoBehaviour b in Live()) b.Call("FixedUpdate");
			Physics.Simulate();
			foreach (MonoBehaviour b in Live()) b.Call("Update");
			foreach (Coroutine co in coroutines.ToArray()) {
				if (Time.time >= co.wakeTime) Resume(co);
			}
			DG.Tweening.DOTween.Update(Time.deltaTime);
			SceneManagement.SceneManager.LoadPending();
		}

		static IEnumerable<MonoBehaviour> Live() {
			return Component.all.OfType<MonoBehaviour>().ToArray().Where(b => b.enabled && b.gameObject.activeInHierarchy);
		}

		internal static void Resume(Coroutine co) {
			if (co.owner.gameObject.activeInHierarchy && co.routine.MoveNext()) {
				co.wakeTime = Time.time + (co.routine.Current is WaitForSeconds wait ? wait.seconds : 0.001f);
			} else {
				coroutines.Remove(co);
			}
		}
	}

	public static class Time {
		/// <summary>
		/// Frames run at a fixed 1/50 s.
		/// </summary>
		public static int frameCount { get; internal set; }
		/// <summary>
		/// deltaTime is fixed here, whereas Unity measures it for each frame.
		/// </summary>
		public const float deltaTime = 0.02f;
		public static float time => frameCount * deltaTime;
	}

	public enum KeyCode { Escape, F12 }

	public static class Input {
		static Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();

		public static bool GetKeyDown(KeyCode key) { return pressed.TryGetValue(key, out int frame) && frame == Time.frameCount; }

		/// <summary>
		/// Host-only: presses the key during the next frame.
		/// </summary>
		public static void Press(KeyCode key) { pressed[key] = Time.frameCount + 1; }
	}

	public static class Application {
		/// <summary>
		/// Host-only: set once Quit was called.
		/// </summary>
		public static bool quitCalled;

		public static void Quit() { quitCalled = true; }

		/// <summary>
		/// There is no renderer: the file is a blank placeholder.
		/// </summary>
		public static void CaptureScreenshot(string filename) { System.IO.File.WriteAllBytes(filename, new byte[0]); }
	}

	public static class Debug {
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Random {
		static System.Random random = new System.Random();

		public static void InitState(int seed) { random = new System.Random(seed); }
		public static float Range(float min, float max) { return min + (float) random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max > min ? random.Next(min, max) : min; }

		public static Vector2 insideUnitCircle {
			get {
				double angle = random.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(random.NextDouble());
				return new Vector2((float) (Math.Cos(angle) * radius), (float) (Math.Sin(angle) * radius));
			}
		}
	}

	public class HeaderAttribute : Attribute {
		public HeaderAttribute(string header) { }
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		static Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static string pending;

		/// <summary>
		/// Host-only: registers the code that builds the scene of that name.
		/// </summary>
		public static void Register(string name, Action build) { builders[name] = build; }

		/// <summary>
		/// The scene is replaced at the end of the frame.
		/// </summary>
		public static void LoadScene(string name) { pending = name; }

		internal static void LoadPending() {
			if (pending == null) return;
			foreach (Transform t in Component.all.OfType<Transform>().Where(t => t.parent == null).ToArray()) Object.Destroy(t.gameObject);
			Engine.coroutines.Clear();
			DG.Tweening.DOTween.tweens.Clear();
			string name = pending;
			pending = null;
			builders[name]();
		}
	}
}
