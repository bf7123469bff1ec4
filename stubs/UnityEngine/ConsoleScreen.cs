// Stand-in for the game engine (UnityEngine): the console screen. It runs the frame loop in real time
// and reads a player's commands from standard input between frames (shared/DESIGN.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace UnityEngine
{
	public static class ConsoleScreen
	{
		const float FrameTime = 1f / 30f;
		static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
		static bool _inputEnded;

		/// <summary>Command handlers by their first word; each takes the rest of the line.</summary>
		public static readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>();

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
				while (now >= resume && !Engine.QuitRequested && _lines.TryDequeue(out line))
				{
					float wait = Execute(line.Trim());
					if (wait > 0) resume = now.AddSeconds(wait);
				}
				if (_inputEnded && _lines.IsEmpty && now >= resume) break;
				int sleep = (int)(FrameTime * 1000 - (DateTime.UtcNow - now).TotalMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
			}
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
				catch (Exception e) { Console.Out.WriteLine("! " + verb + ": " + e.Message); }
			}
			else Console.Out.WriteLine("! unknown command: " + verb);
			return 0f;
		}
	}
}
