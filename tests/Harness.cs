using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What the engine tests share: a new phone, the server stand-in on a free loopback port that the game
/// is pointed at, a new process's statics, frames until something holds, and reading the screen.
/// </summary>
static class Harness
{
	/// <summary>A new phone: its PlayerPrefs in an empty folder of their own.</summary>
	public static void NewPhone()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N")));
	}

	/// <summary>The server stand-in on a free loopback port, and the game's web API calls pointed at it.</summary>
	public static GameServer StartServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		GameServer server = GameServer.Start(port);
		Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:" + port + "/");
		return server;
	}

	/// <summary>As a new process: LanguageManager and SaveAndLoad keep their first instance by a flag that Engine.Reset leaves.</summary>
	public static void FreshStatics()
	{
		foreach (Type type in new[] { typeof(LanguageManager), typeof(SaveAndLoad) })
		{
			type.GetField("created", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}
	}

	/// <summary>Console commands, each followed by the pause it asks for.</summary>
	public static void Play(params string[] lines)
	{
		foreach (string line in lines) Engine.Run(ConsoleScreen.Execute(line));
	}

	/// <summary>A frame of 1/30 s of game time, 5 ms apart.</summary>
	public static void Frame()
	{
		Engine.Step(1f / 30f);
		Thread.Sleep(5);
	}

	/// <summary>Runs frames (Frame unless the test has its own) until done holds (10 s at most).</summary>
	public static void Until(Func<bool> done, string what, Action frame = null)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		while (!done() && DateTime.UtcNow < end) (frame ?? Frame)();
		Assert.True(done(), "timed out waiting for " + what);
	}

	public static bool Shown(string path) { return GameObject.Find(path) != null; }

	public static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
}
