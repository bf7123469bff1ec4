// Stand-in for the game's server: the console program. It serves on 127.0.0.1 until it is stopped. Its web
// API port comes from the first argument, else the environment's GAMESERVER_PORT, else 8090.
using System;
using System.Threading;

public static class Program
{
	public const int DefaultPort = 8090;

	public static void Main(string[] args)
	{
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAMESERVER_PORT");
		GameServer server = GameServer.Start(string.IsNullOrEmpty(setting) ? DefaultPort : int.Parse(setting));
		Console.WriteLine("Server; web API on http://127.0.0.1:" + server.Port + "/, realtime on port " + server.RealtimePort);
		Thread.Sleep(Timeout.Infinite);
	}
}
