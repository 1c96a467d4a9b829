// Stand-in for the Unity engine's player loop. Unity itself is not here: the host part (the
// example, the tests) registers scene builders and drives frames through Engine; one Frame() runs
// Start, FixedUpdate and physics, Update, coroutines, engine components, LateUpdate, end of
// frame, destruction and a requested scene load, in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Engine keeps the object list, the Start queue, timed destructions and the registered scenes,
	/// and each Frame advances Time and works through them. Input's per-frame sets are cleared
	/// after LateUpdate and end-of-frame coroutines, so input queued through KeyUp or Mouse is seen
	/// by one frame only.
	/// </summary>
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Behaviour> pendingStart = new List<Behaviour>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
		static bool loading;
		static int phase;
		internal static string pendingScene;

		/// <summary>Unscaled seconds of one frame.</summary>
		public static float frameTime = 1f / 30f;

		/// <summary>A scene the game may load by name: the builder makes its objects in code.</summary>
		public static void RegisterScene(string name, System.Action build) {
			if (!sceneNames.Contains(name)) sceneNames.Add(name);
			scenes[name] = build;
		}

		/// <summary>Loads a scene at once, as a level load between frames.</summary>
		public static void LoadScene(string name) {
			pendingScene = name;
			LoadPending();
		}

		/// <summary>Forgets every object, scene, input and preference, and resets time.</summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToArray()) Kill(go);
			objects.Clear();
			pendingStart.Clear();
			doomed.Clear();
			sceneNames.Clear();
			scenes.Clear();
			pendingScene = null;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.DeleteAll();
			Application.Reset();
			RenderSettings.ambientLight = new Color(0.212f, 0.227f, 0.259f);
			RenderSettings.ambientIntensity = 1;
		}

		public static void Frame() {
			// Every frame here lasts exactly frameTime, unlike Unity, whose frame time follows
			// real elapsed time.
			Time.Advance(frameTime);
			foreach (Behaviour b in pendingStart.ToArray()) {
				if (!b) { pendingStart.Remove(b); continue; }
				if (!b.isActiveAndEnabled) continue;
				pendingStart.Remove(b);
				b.started = true;
				Invoke(b, "Start", null, false);
			}
			// FixedUpdate and the physics step run at most once a frame here, with the frame's own
			// deltaTime, unlike Unity, which runs them zero or more times a frame and reports
			// fixedDeltaTime as deltaTime inside FixedUpdate.
			if (Time.timeScale > 0) {
				Broadcast("FixedUpdate");
				Physics.Step();
				Resume(1);
			}
			Broadcast("Update");
			Resume(2);
			foreach (Behaviour b in Live<Behaviour>()) if (b.isActiveAndEnabled) b.EngineUpdate();
			Broadcast("LateUpdate");
			Resume(3);
			Input.EndFrame();
			foreach (var d in doomed.ToArray()) {
				if (d.Value > Time.time + 1e-4f) continue;
				doomed.Remove(d);
				if (d.Key) Kill(d.Key);
			}
			LoadPending();
		}

		public static void Run(int frames) {
			for (int i = 0; i < frames && !Application.quit; i++) Frame();
		}

		/// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames = 3000) {
			for (int i = 0; i < maxFrames; i++) {
				if (done()) return true;
				if (Application.quit) return false;
				Frame();
			}
			return done();
		}

		/// <summary>Input for the next frame: a key released.</summary>
		public static void KeyUp(KeyCode key) { Input.keysUp.Add(key); }
		/// <summary>Input for the next frame: the pointer moves there and the button goes down or up.</summary>
		public static void Mouse(int button, bool down, Vector3 position) {
			Input.mousePosition = position;
			(down ? Input.buttonsDown : Input.buttonsUp).Add(button);
		}
		/// <summary>Input from now on: whether the pointer is over a UI element.</summary>
		public static void PointerOverUI(bool over) { Input.overUI = over; }

		// The live components of type T on active objects.
		internal static IEnumerable<T> Live<T>() {
			foreach (GameObject go in objects.ToArray())
				if (go && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is T t && c) yield return t;
		}

		static void Broadcast(string message) {
			foreach (MonoBehaviour mb in Live<MonoBehaviour>())
				if (mb.started && mb.isActiveAndEnabled) Invoke(mb, message, null, false);
		}

		internal static bool Invoke(Component c, string name, object arg, bool message) {
			MethodInfo m = Messages.Find(c.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try {
				object result = m.Invoke(c, args);
				if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void Step(Coroutine co) {
			if (co.done) return;
			co.frame = Time.frameCount;
			co.phase = phase;
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (!more) {
				co.Stop();
				foreach (Coroutine w in co.waiters.ToArray()) Step(w);
				return;
			}
			object y = co.routine.Current;
			co.waiting = y;
			if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
			if (y is Coroutine inner && !inner.done) inner.waiters.Add(co);
		}

		// 1: after physics, 2: after Update, 3: end of frame.
		static void Resume(int at) {
			phase = at;
			foreach (MonoBehaviour mb in Live<MonoBehaviour>())
				foreach (Coroutine co in mb.coroutines.ToArray()) {
					if (co.done || !mb || !mb.gameObject.activeInHierarchy) continue;
					object y = co.waiting;
					bool fresh = co.frame < Time.frameCount;
					bool due;
					if (y is WaitForFixedUpdate) due = at == 1 && fresh;
					else if (y is WaitForEndOfFrame) due = at == 3 && (fresh || co.phase < 3);
					else if (y is WaitForSeconds) due = at == 2 && fresh && Time.time + 1e-4f >= co.resumeAt;
					else if (y is Coroutine inner) due = at == 2 && fresh && inner.done;
					else due = at == 2 && fresh;
					if (due) Step(co);
				}
			phase = 0;
		}

		internal static void Added(Component c) {
			if (!loading && c.gameObject.activeInHierarchy) Awaken(c);
		}

		static void Awaken(Component c) {
			if (!(c is Behaviour b) || b.awoken) return;
			b.awoken = true;
			Invoke(b, "Awake", null, false);
			if (b.enabled && b.gameObject.activeInHierarchy) Invoke(b, "OnEnable", null, false);
			if (b is MonoBehaviour && !b.started) pendingStart.Add(b);
		}

		internal static void ActivationChanged(GameObject go, bool active) {
			if (loading) return;
			foreach (Component c in go.components.ToArray()) {
				if (!(c is Behaviour b) || !c) continue;
				if (active) {
					if (!b.awoken) Awaken(b);
					else if (b.enabled) Invoke(b, "OnEnable", null, false);
				} else {
					if (b.awoken && b.enabled) Invoke(b, "OnDisable", null, false);
					if (b is MonoBehaviour mb) mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
		}

		internal static void Destroy(Object o, float t) {
			if (o) doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		static void Kill(Object o) {
			if (!o) return;
			if (o is GameObject go) {
				foreach (Transform child in go.transform) Kill(child.gameObject);
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) Kill(c);
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
				go.destroyed = go.transform.destroyed = true;
				return;
			}
			var comp = (Component)o;
			if (comp is Transform) { Kill(comp.gameObject); return; }
			if (comp is Behaviour b && b.awoken) {
				if (b.enabled && b.gameObject.activeInHierarchy) Invoke(b, "OnDisable", null, false);
				Invoke(b, "OnDestroy", null, false);
			}
			if (comp is MonoBehaviour mb) mb.StopAllCoroutines();
			comp.gameObject.components.Remove(comp);
			comp.destroyed = true;
		}

		static void LoadPending() {
			if (pendingScene == null) return;
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in objects.ToArray())
				if (go && go.transform.parent == null && !go.keep) Kill(go);
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneNames.IndexOf(name);
			Time.timeSinceLevelLoad = 0;
			loading = true;
			try {
				if (scenes.TryGetValue(name, out System.Action build)) build();
			} finally {
				loading = false;
			}
			foreach (GameObject go in objects.ToArray())
				if (go && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) if (c) Awaken(c);
		}

		internal static GameObject Clone(GameObject original) {
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(original, null, map);
			copy.transform.position = original.transform.position;
			copy.transform.rotation = original.transform.rotation;
			foreach (Object o in map.Values) {
				if (!(o is Component c) || c is Transform) continue;
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(c) is Object v && map.TryGetValue(v, out Object nv)) f.SetValue(c, nv);
			}
			if (!loading && copy.activeInHierarchy) ActivationChanged(copy, true);
			return copy;
		}

		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map) {
			var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			copy.SetActive(original.activeSelf);
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components) {
				if (c is Transform || !c) continue;
				Component cc = c.Copy();
				map[c] = copy.Attach(cc);
			}
			foreach (Transform child in original.transform) CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}
	}

	public static class Time {
		public static float time, deltaTime, unscaledDeltaTime, timeSinceLevelLoad;
		public static float timeScale = 1;
		public static int frameCount;
		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}
		internal static void Reset() {
			time = deltaTime = unscaledDeltaTime = timeSinceLevelLoad = 0;
			timeScale = 1;
			frameCount = 0;
		}
	}

	public delegate void LogCallback(string condition, string stackTrace, LogType type);
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application {
		public static string loadedLevelName = "";
		public static int loadedLevel = -1;
		/// <summary>The addresses the game asked to open; nothing is opened.</summary>
		public static readonly List<string> openedUrls = new List<string>();
		public static bool quit;
		public static event LogCallback logMessageReceived;

		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		public static void OpenURL(string url) { openedUrls.Add(url); }
		/// <summary>
		/// This only sets quit, which ends Run and RunUntil early, whereas Unity closes the player.
		/// </summary>
		public static void Quit() { quit = true; }
		/// <summary>
		/// Listeners here always receive an empty stack trace, whereas Unity passes the trace of
		/// the log call.
		/// </summary>
		internal static void Log(string message, LogType type) { logMessageReceived?.Invoke(message, "", type); }
		internal static void Reset() {
			loadedLevelName = "";
			loadedLevel = -1;
			openedUrls.Clear();
			quit = false;
		}
	}

	public static class Debug {
		public static void Log(object message) { Application.Log(message + "", LogType.Log); }
		public static void LogWarning(object message) { Application.Log(message + "", LogType.Warning); }
		public static void LogError(object message) { Application.Log(message + "", LogType.Error); }
		public static void LogException(Exception e) {
			Console.Error.WriteLine(e);
			Application.Log(e.ToString(), LogType.Exception);
		}
		/// <summary>
		/// These draw nothing here, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0) { }
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Values stay in memory for the process only and are cleared by Engine.Reset, unlike
		/// Unity, which saves them between runs.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public enum KeyCode { None, Escape = 27 }

	public struct Touch {
		public int fingerId;
	}

	public static class Input {
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		internal static readonly HashSet<int> buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
		internal static bool overUI;
		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];

		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }

		internal static void EndFrame() {
			keysUp.Clear();
			buttonsDown.Clear();
			buttonsUp.Clear();
		}
		internal static void Reset() {
			EndFrame();
			overUI = false;
			mousePosition = Vector3.zero;
		}
	}
}
