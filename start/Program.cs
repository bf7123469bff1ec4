// The start: the engine's part of running the game. It registers a builder for each scene the code
// loads, loads the first scene and runs the frame loop with the console screen until the game quits.
using UnityEngine;

public static class Program
{
	public const string FirstScene = "MPMainMenu";

	public static void Main(string[] args)
	{
		Scenes.Register();
		Engine.LoadSceneNow(FirstScene);
		ConsoleScreen.Run();
	}
}
