// Stand-in for the game engine (UnityEngine): the host's own part. It keeps the objects of the scene,
// calls the lifecycle messages as the engine does, runs the frame loop, coroutines, Invoke and delayed
// Destroy, and loads scenes through the builders the start registers. The start and the tests drive it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The host that runs the game's scripts: scene registry, lifecycle and the frame loop.</summary>
	public static class Engine
	{
		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<float, Object>> _delayedDestroys = new List<KeyValuePair<float, Object>>();
		static readonly List<Object> _pendingDestroys = new List<Object>();
		static readonly List<InvokeCall> _invokes = new List<InvokeCall>();
		static readonly ConcurrentQueue<Action> _mainThread = new ConcurrentQueue<Action>();
		static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		static string _pendingScene;
		static AsyncOperation _pendingOperation;

		/// <summary>Objects made while this is set are assets (prefabs): outside the scene, with no lifecycle.</summary>
		public static bool BuildingAsset;
		internal static bool Suspended;

		/// <summary>Errors and exceptions logged since the last Reset, for a caller that checks a run was clean.</summary>
		public static readonly List<string> Errors = new List<string>();

		/// <summary>Raised for every line the game logs, after it is printed.</summary>
		public static Action<LogType, string> OnLog;

		public static bool QuitRequested { get; internal set; }

		#region Scenes

		public static void RegisterScene(string name, Action builder) { _scenes[name] = builder; }

		public static bool HasScene(string name) { return _scenes.ContainsKey(name); }

		internal static AsyncOperation RequestScene(string name)
		{
			_pendingOperation = new AsyncOperation();
			if (!_scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				_pendingOperation.isDone = true;
				return _pendingOperation;
			}
			_pendingScene = name;
			return _pendingOperation;
		}

		/// <summary>Loads a scene now: destroys what DontDestroyOnLoad did not keep, then runs its builder.</summary>
		public static void LoadSceneNow(string name)
		{
			_pendingScene = null;
			foreach (GameObject go in _objects.Where(g => g.transform.parent == null && !g.keptOnLoad && !g.isAsset).ToList())
			{
				DestroyNow(go);
			}
			SceneManagement.SceneManager.SetActive(name);
			_scenes[name]();
			if (_pendingOperation != null) { _pendingOperation.isDone = true; _pendingOperation = null; }
		}

		#endregion

		#region Objects and lifecycle

		internal static void Register(GameObject go) { _objects.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects() { return _objects.Where(g => !g.isAsset && !g.destroyed); }

		internal static void ComponentAdded(Component c)
		{
			if (Suspended) return;
			Serialization.Fill(c);
			if (!c.gameObject.isAsset && c.gameObject.activeInHierarchy) Activate(c);
		}

		/// <summary>Awake once, then OnEnable, for a component whose object is active.</summary>
		internal static void Activate(Component c)
		{
			if (c.destroyed || !(c is MonoBehaviour)) return;
			if (!c.awoken)
			{
				c.awoken = true;
				CallMessage(c, "Awake", null);
			}
			Behaviour b = (Behaviour)c;
			if (!c.destroyed && b.enabled && !c.enableCalled && c.gameObject.activeInHierarchy)
			{
				c.enableCalled = true;
				CallMessage(c, "OnEnable", null);
			}
		}

		internal static void Deactivate(Component c)
		{
			if (!c.enableCalled) return;
			c.enableCalled = false;
			CallMessage(c, "OnDisable", null);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset) return;
			if (nowActive)
			{
				foreach (GameObject g in go.Descendants(false).ToList())
				{
					foreach (Component c in g.components.ToList()) if (g.activeInHierarchy) Activate(c);
				}
			}
			else
			{
				foreach (GameObject g in go.Descendants(true).ToList())
				{
					foreach (Component c in g.components.ToList())
					{
						Deactivate(c);
						if (c is MonoBehaviour) Coroutines.Stop((MonoBehaviour)c, r => true);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
			if (enabled) Activate(b); else Deactivate(b);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (delay <= 0f) { if (!_pendingDestroys.Contains(obj)) _pendingDestroys.Add(obj); }
			else _delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject)
			{
				GameObject go = (GameObject)obj;
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList()) DestroyComponent(c);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				_objects.Remove(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
			}
			else if (obj is Component)
			{
				DestroyComponent((Component)obj);
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			Deactivate(c);
			if (c is MonoBehaviour)
			{
				Coroutines.Stop((MonoBehaviour)c, r => true);
				CancelInvoke((MonoBehaviour)c, null);
			}
			if (c.awoken) CallMessage(c, "OnDestroy", null);
			c.destroyed = true;
		}

		#endregion

		#region Messages

		/// <summary>A method the engine would call by name on a script: public or private, on the type or a base.</summary>
		public static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (_methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1)
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
				if (found != null) break;
			}
			_methods[key] = found;
			return found;
		}

		/// <summary>Calls a message method if the component has it; an exception is logged, as the engine does.</summary>
		internal static bool CallMessage(Component c, string name, object arg)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return false;
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				IEnumerator routine = result as IEnumerator;
				if (routine != null && c.gameObject.activeInHierarchy) Coroutines.Start((MonoBehaviour)c, routine, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Sends a message to every script of the scene that has it (OnApplicationPause and the like).</summary>
		public static void Broadcast(string name, object arg)
		{
			foreach (GameObject go in SceneObjects().Where(g => g.activeInHierarchy).ToList())
			{
				foreach (Component c in go.components.ToList())
				{
					if (c is MonoBehaviour && !c.destroyed && ((Behaviour)c).enabled) CallMessage(c, name, arg);
				}
			}
		}

		#endregion

		#region Invoke

		class InvokeCall
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			_invokes.Add(new InvokeCall { target = target, method = method, time = Time.time + delay, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			_invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return _invokes.Any(i => i.target == (object)target && i.method == method);
		}

		static void RunInvokes()
		{
			foreach (InvokeCall call in _invokes.Where(i => i.time <= Time.time).ToList())
			{
				if (call.target == null) { _invokes.Remove(call); continue; }
				if (!call.target.gameObject.activeInHierarchy) continue;
				if (call.repeat > 0f) call.time += call.repeat; else _invokes.Remove(call);
				CallMessage(call.target, call.method, null);
			}
		}

		#endregion

		#region Frame loop

		/// <summary>Runs an action on the game's thread before the next frame (for network callbacks).</summary>
		public static void Post(Action action) { _mainThread.Enqueue(action); }

		/// <summary>One frame: Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of frame, Destroy.</summary>
		public static void Step(float delta)
		{
			Time.Advance(delta);
			Input.NextFrame();
			Action action;
			while (_mainThread.TryDequeue(out action))
			{
				try { action(); } catch (Exception e) { Debug.LogException(e); }
			}
			if (_pendingScene != null) LoadSceneNow(_pendingScene);

			List<MonoBehaviour> scripts = LiveScripts();
			foreach (MonoBehaviour s in scripts)
			{
				if (!s.started && s.awoken && s.isActiveAndEnabled && !s.destroyed)
				{
					s.started = true;
					CallMessage(s, "Start", null);
				}
			}
			// FixedUpdate runs exactly once per frame here, whatever Time.fixedDeltaTime holds.
			// Unity runs it once per fixed step, so a frame can have none or several.
			Each(scripts, "FixedUpdate");
			Each(scripts, "Update");
			RunInvokes();
			Coroutines.Resume(false);
			Each(scripts, "LateUpdate");
			Coroutines.Resume(true);

			foreach (KeyValuePair<float, Object> d in _delayedDestroys.Where(d => d.Key <= Time.time).ToList())
			{
				_delayedDestroys.Remove(d);
				ScheduleDestroy(d.Value, 0f);
			}
			List<Object> destroys = _pendingDestroys.ToList();
			_pendingDestroys.Clear();
			foreach (Object o in destroys) DestroyNow(o);
		}

		static List<MonoBehaviour> LiveScripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects().ToList())
			{
				foreach (Component c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		static void Each(List<MonoBehaviour> scripts, string message)
		{
			foreach (MonoBehaviour s in scripts)
			{
				if (s.started && !s.destroyed && s.isActiveAndEnabled) CallMessage(s, message, null);
			}
		}

		/// <summary>Steps frames of the given length until the given seconds of game time have passed.</summary>
		public static void Run(float seconds, float delta = 1f / 30f)
		{
			for (float t = 0; t < seconds - 1e-4f && !QuitRequested; t += delta) Step(delta);
		}

		/// <summary>The app ends: every object is destroyed, as the engine does on quit (OnDisable, OnDestroy).</summary>
		public static void Shutdown()
		{
			foreach (GameObject go in _objects.Where(g => g.transform.parent == null && !g.isAsset).ToList()) DestroyNow(go);
		}

		/// <summary>Destroys every object and forgets all pending work, input and loaded PlayerPrefs; scene builders stay registered.</summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
			_objects.Clear();
			_invokes.Clear();
			_delayedDestroys.Clear();
			_pendingDestroys.Clear();
			Coroutines.Clear();
			Action a;
			while (_mainThread.TryDequeue(out a)) { }
			_pendingScene = null;
			QuitRequested = false;
			Errors.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Forget();
		}

		#endregion
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Yielding this resumes the routine the way a yield of null does: after Update on the next
	/// frame. Unity resumes it after FixedUpdate instead.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress here is only 0 or 1. Unity also reports values in between while the load runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		/// <summary>
		/// This stub never reads this flag, so setting it false does not hold the scene back. Unity
		/// stops the load at 0.9 progress until it is true again.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal float waitUntil;
		internal object waitFor;
		internal bool endOfFrame;
		internal bool done;
		internal int lastFrame;
	}

	/// <summary>The coroutine scheduler: a routine runs at once to its first yield, then as its yields allow.</summary>
	internal static class Coroutines
	{
		static readonly List<Coroutine> _running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = name };
			c.stack.Push(routine);
			_running.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in _running.Where(c => c.owner == (object)owner && which(c)).ToList())
			{
				c.done = true;
				_running.Remove(c);
			}
		}

		internal static void Clear() { _running.Clear(); }

		static void Advance(Coroutine c)
		{
			c.lastFrame = Time.frameCount;
			c.waitFor = null;
			c.endOfFrame = false;
			c.waitUntil = 0f;
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					c.stack.Clear();
				}
				if (!more)
				{
					if (c.stack.Count > 0) c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; _running.Remove(c); }
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				else if (y is WaitForEndOfFrame) c.endOfFrame = true;
				else if (y is IEnumerator && !(y is CustomYieldInstruction)) { c.stack.Push((IEnumerator)y); continue; }
				else if (y != null) c.waitFor = y;
				return;
			}
		}

		static bool Waiting(object w)
		{
			if (w == null) return false;
			if (w is Coroutine) return !((Coroutine)w).done;
			if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return ((CustomYieldInstruction)w).keepWaiting;
			PropertyInfo isDone = w.GetType().GetProperty("isDone");
			if (isDone != null && isDone.PropertyType == typeof(bool)) return !(bool)isDone.GetValue(w);
			return false;
		}

		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in _running.ToList())
			{
				if (c.done) continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; _running.Remove(c); continue; }
				if (c.endOfFrame != endOfFrame) continue;
				if (!endOfFrame && c.lastFrame == Time.frameCount) continue;
				if (c.waitUntil > Time.time || Waiting(c.waitFor)) continue;
				Advance(c);
			}
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This advances only by frame deltas and by Pass, so it stays the same within a frame.
		/// Unity's reads the real clock on each call.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static float unscaledTime { get { return realtimeSinceStartup; } }
		/// <summary>
		/// This gives the whole game time and is not reset when a scene loads, unlike Unity.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance(float delta)
		{
			frameCount++;
			unscaledDeltaTime = delta;
			realtimeSinceStartup += delta;
			deltaTime = delta * timeScale;
			time += deltaTime;
		}

		/// <summary>Real time that passed with no frames (the app in the background).</summary>
		internal static void Pass(float seconds) { realtimeSinceStartup += seconds; }

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>
		/// This is always true here. Unity gives true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context argument of these overloads is ignored here. Unity uses it to point at that
		/// object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		/// <summary>
		/// Both DrawLine overloads do nothing in this stub. Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (Engine.Errors)
			{
				if (type == LogType.Error || type == LogType.Exception) Engine.Errors.Add(text);
				Console.Error.WriteLine("[" + type + "] " + text);
			}
			if (Engine.OnLog != null) Engine.OnLog(type, text);
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
		/// <summary>
		/// This can be set here and defaults to LinuxPlayer. Unity's platform is read-only and
		/// reflects where the game actually runs.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		/// <summary>
		/// isEditor and isMobilePlatform are fixed at false here. Unity reports the real editor and
		/// device.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		/// <summary>
		/// This can be set here and defaults to "1.0". Unity's version is read-only and comes from
		/// the player settings.
		/// </summary>
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// This value is stored only. The frame loops here pace frames by their own 1/30 s step,
		/// not by this, unlike Unity.
		/// </summary>
		public static int targetFrameRate { get; set; } = 30;
		public static bool runInBackground { get; set; }

		public static void LoadLevel(string name) { Engine.RequestScene(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestScene(name); }

		public static void Quit()
		{
			Engine.Broadcast("OnApplicationQuit", null);
			Engine.QuitRequested = true;
		}

		/// <summary>
		/// This only logs the URL. Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application; OpenURL; " + url); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static Scene _active = new Scene { name = "", buildIndex = -1 };
		static readonly List<string> _loaded = new List<string>();

		internal static void SetActive(string name)
		{
			if (!_loaded.Contains(name)) _loaded.Add(name);
			// buildIndex here is the order in which scenes were first loaded, starting at 0, not
			// their index in the build settings as in Unity.
			_active = new Scene { name = name, buildIndex = _loaded.IndexOf(name) };
		}

		public static Scene GetActiveScene() { return _active; }
		public static void LoadScene(string name) { Engine.RequestScene(name); }
		public static AsyncOperation LoadSceneAsync(string name) { return Engine.RequestScene(name); }
	}
}
