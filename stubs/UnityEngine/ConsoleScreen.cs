// Stand-in for the game engine (UnityEngine): the console screen. It runs the frame loop in real time
// and reads a player's commands from standard input between frames (shared/DESIGN.md): screen, press,
// call, type, tap, wait, away, quit. Objects are named by their hierarchy path; a name that siblings
// share gets "#n" (the n-th of them, from 1).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class ConsoleScreen
	{
		const float FrameTime = 1f / 30f;
		/// <summary>A person's pace: after a press, a typed field or a tap, the next command waits this long.</summary>
		const float Pace = 0.2f;
		static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
		static bool _inputEnded;

		/// <summary>Command handlers by their first word; each takes the rest of the line.</summary>
		public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>
		{
			{ "screen", rest => Print() },
			{ "press", Press },
			{ "call", Call },
			{ "type", Type },
			{ "tap", Tap },
			{ "away", Away },
		};

		/// <summary>Runs frames in real time until the game quits or the input ends, taking commands between frames.</summary>
		public static void Run()
		{
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) _lines.Enqueue(line);
				_inputEnded = true;
			});
			reader.IsBackground = true;
			reader.Start();

			DateTime last = DateTime.UtcNow;
			DateTime resume = last;
			while (!Engine.QuitRequested)
			{
				DateTime now = DateTime.UtcNow;
				Engine.Step((float)(now - last).TotalSeconds);
				last = now;
				string line;
				// A tap's press and release take a frame each; the next command waits for them.
				while (now >= resume && !Engine.QuitRequested && !Input.Pending && _lines.TryDequeue(out line))
				{
					float wait = Execute(line.Trim());
					if (wait > 0) resume = now.AddSeconds(wait);
					last = DateTime.UtcNow;
				}
				if (_inputEnded && _lines.IsEmpty && now >= resume && !Input.Pending) break;
				int sleep = (int)(FrameTime * 1000 - (DateTime.UtcNow - now).TotalMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
			}
			if (!Engine.QuitRequested) Application.Quit();
			Engine.Shutdown();
		}

		/// <summary>Carries out one command; answers the seconds to wait before the next one.</summary>
		public static float Execute(string line)
		{
			if (line.Length == 0 || line.StartsWith("#")) return 0f;
			int space = line.IndexOf(' ');
			string verb = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			float seconds;
			switch (verb)
			{
				case "quit":
					Application.Quit();
					return 0f;
				case "wait":
					return float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : 0f;
			}
			Action<string> handler;
			if (Commands.TryGetValue(verb, out handler))
			{
				try { handler(rest); }
				catch (Exception e)
				{
					Console.Out.WriteLine("! " + verb + ": " + e.Message);
					return 0f;
				}
				return verb == "press" || verb == "type" || verb == "tap" ? Pace : 0f;
			}
			Console.Out.WriteLine("! unknown command: " + verb);
			return 0f;
		}

		#region Objects by path

		/// <summary>Every active object of the scene, depth first, with its path.</summary>
		static IEnumerable<KeyValuePair<string, GameObject>> Objects()
		{
			List<Transform> roots = Engine.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform).ToList();
			return roots.Where(r => r.gameObject.activeInHierarchy).SelectMany(r => Walk(r, Segment(r, roots)));
		}

		static IEnumerable<KeyValuePair<string, GameObject>> Walk(Transform t, string path)
		{
			yield return new KeyValuePair<string, GameObject>(path, t.gameObject);
			foreach (Transform c in t.children.ToList().Where(c => c.gameObject.activeInHierarchy))
			{
				foreach (KeyValuePair<string, GameObject> p in Walk(c, path + "/" + Segment(c, t.children))) yield return p;
			}
		}

		static string Segment(Transform t, List<Transform> siblings)
		{
			List<Transform> same = siblings.Where(s => s.gameObject.name == t.gameObject.name).ToList();
			return same.Count == 1 ? t.gameObject.name : t.gameObject.name + "#" + (same.IndexOf(t) + 1);
		}

		static GameObject Find(string path)
		{
			GameObject go = Objects().Where(p => p.Key == path).Select(p => p.Value).FirstOrDefault();
			if (go == null) throw new ArgumentException("unknown path: " + path);
			return go;
		}

		/// <summary>Whether a parent CanvasGroup hides the object (alpha 0) or lets the pointer through it.</summary>
		static bool Group(GameObject go, Func<CanvasGroup, bool> blocks)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && blocks(g)) return true;
			}
			return false;
		}

		#endregion

		#region Commands

		/// <summary>Each visible object that carries UI, with its state, and each one a tap reaches, with the screen point of its centre.</summary>
		static void Print()
		{
			StringBuilder sb = new StringBuilder("-- screen: " + Application.loadedLevelName + " --\n");
			foreach (KeyValuePair<string, GameObject> p in Objects())
			{
				GameObject go = p.Value;
				List<string> parts = new List<string>();
				foreach (Component c in go.GetComponents<Component>())
				{
					if (c is Behaviour && !((Behaviour)c).enabled) continue;
					if (c is Text) parts.Add(Quote(((Text)c).text));
					else if (c is Image && ((Image)c).sprite != null) parts.Add("image " + ((Image)c).sprite.name);
					else if (c is Button) parts.Add("button");
					else if (c is Toggle) parts.Add("toggle " + (((Toggle)c).isOn ? "on" : "off"));
					else if (c is InputField) parts.Add("field " + Quote(((InputField)c).text));
					else if (c is Slider) parts.Add("slider " + ((Slider)c).value.ToString(CultureInfo.InvariantCulture));
					else if (c is Collider2D && Camera.main != null)
					{
						Vector3 s = Camera.main.WorldToScreenPoint(((Collider2D)c).worldRect.center);
						parts.Add("tap " + Mathf.RoundToInt(s.x) + " " + Mathf.RoundToInt(s.y));
					}
					else if (c is SpriteRenderer && ((SpriteRenderer)c).enabled && ((SpriteRenderer)c).sprite != null) parts.Add("sprite " + ((SpriteRenderer)c).sprite.name);
					if (c is Selectable && !((Selectable)c).IsInteractable()) parts.Add("(not interactable)");
				}
				if (parts.Count > 0 && !Group(go, g => g.alpha <= 0f)) sb.Append(p.Key).Append("  ").Append(string.Join("  ", parts)).Append('\n');
			}
			Console.Out.Write(sb.ToString());
		}

		static string Quote(string s) { return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\""; }

		/// <summary>A press and release on a UI object, as a finger on the screen.</summary>
		static void Press(string path)
		{
			GameObject go = Find(path);
			if (EventSystem.current == null) throw new InvalidOperationException("the scene has no EventSystem");
			if (Group(go, g => !g.blocksRaycasts)) throw new InvalidOperationException(path + " can't be reached");
			Selectable s = go.GetComponent<Selectable>();
			if (s != null && !s.IsInteractable()) Console.Out.WriteLine("! not interactable: " + path);
			bool handled = false;
			for (Transform t = go.transform; t != null; t = t.parent) handled |= t.GetComponents<IEventSystemHandler>().Length > 0;
			if (!handled) Console.Out.WriteLine("! nothing to press at " + path);
			EventSystem.current.Press(go);
		}

		/// <summary>Types into an input field: a press on it, the text, then the end of the edit. The path is the longest start of the line that names a field.</summary>
		static void Type(string rest)
		{
			string[] words = rest.Split(' ');
			for (int n = words.Length; n > 0; n--)
			{
				string path = string.Join(" ", words.Take(n));
				GameObject go = Objects().Where(p => p.Key == path && p.Value.GetComponent<InputField>() != null).Select(p => p.Value).FirstOrDefault();
				if (go == null) continue;
				InputField field = go.GetComponent<InputField>();
				if (!field.IsInteractable()) throw new InvalidOperationException("not interactable: " + path);
				Press(path);
				try { field.Type(string.Join(" ", words.Skip(n))); }
				catch (Exception e) { Debug.LogException(e); }
				return;
			}
			throw new ArgumentException("no input field at " + rest);
		}

		/// <summary>Calls a public method of the first active, enabled component of a type, as a button wired in the scene does;
		/// PATH/TYPE.METHOD calls the one on the object at that path (a row of a list, where each row's button calls its own).</summary>
		static void Call(string rest)
		{
			string[] words = Words(rest);
			int dot = words.Length == 0 ? -1 : words[0].LastIndexOf('.');
			if (dot < 0) throw new ArgumentException("usage: call [PATH/]TYPE.METHOD [args]");
			string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
			int slash = typeName.LastIndexOf('/');
			GameObject at = slash < 0 ? null : Find(typeName.Substring(0, slash));
			typeName = typeName.Substring(slash + 1);
			string[] args = words.Skip(1).ToArray();
			System.Type type = Resources.ComponentType(typeName);
			if (type == null) throw new ArgumentException("unknown type: " + typeName);
			Component target = (at == null ? Object.FindObjectsOfType(type).Cast<Component>() : at.GetComponents(type))
				.FirstOrDefault(c => !(c is Behaviour) || ((Behaviour)c).enabled);
			if (target == null) throw new ArgumentException("no active " + typeName);
			MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == methodName
				&& m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
			if (method == null) throw new ArgumentException(typeName + " has no public method " + methodName + " taking " + args.Length + " argument(s)");
			ParameterInfo[] ps = method.GetParameters();
			object[] values = ps.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			try { method.Invoke(target, values); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static object Parse(string s, System.Type type)
		{
			if (type.IsEnum) return Enum.Parse(type, s, true);
			return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
		}

		/// <summary>The words of a line; a word in double quotes may hold spaces.</summary>
		static string[] Words(string line)
		{
			return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
		}

		/// <summary>A press at a screen point on one frame and its release on the next.</summary>
		static void Tap(string rest)
		{
			float[] xy = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
			if (xy.Length != 2) throw new ArgumentException("usage: tap X Y");
			Input.QueuePointer(new Vector2(xy[0], xy[1]), true);
			Input.QueuePointer(new Vector2(xy[0], xy[1]), false);
		}

		/// <summary>The app goes to the background for that long (no frames run) and comes back.</summary>
		static void Away(string rest)
		{
			float seconds = float.Parse(rest, CultureInfo.InvariantCulture);
			Engine.Broadcast("OnApplicationPause", true);
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
			Time.Pass(seconds);
			Engine.Broadcast("OnApplicationPause", false);
		}

		#endregion
	}
}
