// Stand-in for the Unity engine, which no registry serves: the loaded scene, its objects and
// components, and the frame loop that calls the scripts. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
	public class Object {
		public string name;
		/// <summary>
		/// The copy keeps the original's name and sets position and rotation as local values under
		/// the given parent; Unity adds "(Clone)" to the name and takes them as world values. Only
		/// the object's own components are copied, each shallowly, whereas Unity copies the child
		/// objects too.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) {
			var g = (GameObject)original.MemberwiseClone();
			g.components = original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			g.components.ForEach(c => c.gameObject = g);
			g.transform.parent = parent;
			g.transform.localPosition = position;
			g.transform.localRotation = rotation;
			Engine.objects.Add(g);
			Engine.Call(g, "Awake");
			return g;
		}
		/// <summary>
		/// Only a GameObject can be destroyed here: passing a component throws
		/// InvalidCastException, where Unity removes just that component.
		/// </summary>
		public static void Destroy(Object obj) => Engine.destroyed.Add((GameObject)obj);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.objects.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool activeSelf = true;
		internal List<Component> components = new List<Component>();
		public GameObject(string name, params Type[] components) {
			this.name = name;
			AddComponent(typeof(Transform));
			foreach (var t in components) AddComponent(t);
		}
		public Transform transform => GetComponent<Transform>();
		public Component AddComponent(Type componentType) {
			var c = (Component)Activator.CreateInstance(componentType);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponent<T>() ?? Engine.objects.Where(g => g.transform.parent == transform)
			.Select(g => g.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		public void SetActive(bool value) => activeSelf = value;
		/// <summary>
		/// A message that no script receives is silently dropped; Unity by default logs an error
		/// for it.
		/// </summary>
		public void SendMessage(string methodName, object value = null) => Engine.Call(this, methodName, value);
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.b == this && i.name == methodName);
		public void StartCoroutine(IEnumerator routine) {
			var c = new Engine.Coroutine { routine = routine };
			if (Engine.Step(c)) Engine.coroutines.Add(c);
		}
	}

	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 position {
			get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint(localPosition);
			set => localPosition = parent == null ? value : parent.localToWorldMatrix.inverse.MultiplyPoint(value);
		}
		public Vector3 forward => localRotation * new Vector3(0, 0, 1);
		public Matrix4x4 localToWorldMatrix => new Matrix4x4 { m = N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation.q)
			* N.Matrix4x4.CreateTranslation(localPosition) * (parent == null ? N.Matrix4x4.Identity : parent.localToWorldMatrix.m) };
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// The host's part: the scene makers that example/ registers, the loaded scene and the frames.
	public static class Engine {
		public const float frameTime = 0.02f;
		public static Dictionary<string, Func<GameObject[]>> scenes = new Dictionary<string, Func<GameObject[]>>();
		public static List<GameObject> objects = new List<GameObject>();
		public static bool quit;
		internal static string scene, next;
		internal static List<GameObject> destroyed = new List<GameObject>();
		internal static List<(MonoBehaviour b, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static int frame;

		internal class Coroutine {
			public IEnumerator routine;
			public int frame;
			public float at;
		}

		public static void Frame() {
			frame++;
			Time.deltaTime = frameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += frameTime;
			foreach (var b in Behaviours().Where(started.Add)) Call(b, "Start");
			foreach (var b in Behaviours().Where(started.Contains)) Call(b, "Update");
			foreach (var i in invokes.Where(i => i.at <= Time.time).ToList()) {
				invokes.Remove(i);
				Call(i.b, i.name);
			}
			foreach (var c in coroutines.Where(c => c.frame < frame && c.at <= Time.time).ToList()) {
				if (!Step(c)) coroutines.Remove(c);
			}
			GUI.drawn.Clear();
			foreach (var b in Behaviours().Where(started.Contains)) Call(b, "OnGUI");
			objects.RemoveAll(destroyed.Contains);
			destroyed.Clear();
			Input.mouseButton = false;
			Input.keyUp = KeyCode.None;
			GUI.pressed = null;
			if (next != null) {
				scene = next;
				next = null;
				objects = scenes[scene]().ToList();
				invokes.Clear();
				coroutines.Clear();
				started.Clear();
				objects.ForEach(g => Call(g, "Awake"));
			}
		}

		static List<MonoBehaviour> Behaviours() =>
			objects.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

		internal static bool Step(Coroutine c) {
			try {
				if (!c.routine.MoveNext()) return false;
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				return false;
			}
			c.frame = frame;
			c.at = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
			return true;
		}

		internal static void Call(GameObject g, string name, object value = null) {
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) Call(b, name, value);
		}

		// Finds the method by name whatever its access, as Unity does; a script's exception is written out.
		internal static void Call(MonoBehaviour b, string name, object value = null) {
			var key = (b.GetType(), name);
			if (!methods.TryGetValue(key, out var m)) {
				methods[key] = m = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			try {
				m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}

	public static class Time {
		public static float time, deltaTime, realtimeSinceStartup, timeScale = 1;
	}

	public static class Input {
		public static bool mouseButton;
		public static KeyCode keyUp;
		public static bool GetMouseButton(int button) => button == 0 && mouseButton;
		public static bool GetKeyUp(KeyCode key) => key == keyUp;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Resources {
		public static T Load<T>(string path) where T : Object =>
			LoadAll<T>(Path.GetDirectoryName(path)).FirstOrDefault(a => a.name == Path.GetFileName(path));
		/// <summary>
		/// Every file is loaded as a TextAsset whatever T is, so asking for another type throws
		/// InvalidCastException; Unity loads the asset of the requested type.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object {
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir).OrderBy(f => f)
				.Select(f => (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
		}
	}

	public static class Application {
		public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
		public static void Quit() => Engine.quit = true;
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name;
	}

	public static class SceneManager {
		public static void LoadScene(string sceneName) => Engine.next = sceneName;
		public static Scene GetActiveScene() => new Scene { name = Engine.scene };
	}
}
