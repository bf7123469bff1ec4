// The "MPMainMenu" scene's multiplayer part (the engine's part, as Scenes.cs): the objects the scene holds
// for MultiplayerManager and its handlers to find.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// MultiplayerManager with Services and SmartfoxComponent, and each handler on an object of its own
	/// with the timers it uses. They wake when all are there (the manager first), so every field the
	/// manager holds is the handler that Singleton gives.
	/// </summary>
	static partial void Multiplayer()
	{
		if (Object.FindObjectOfType<MultiplayerManager>() != null) return;
		List<GameObject> handlers = new List<GameObject>
		{
			Handler<Profiles>("Profiles"), Handler<Leagues>("Leagues"),
			Handler<ConnectionHandler>("ConnectionHandler", "_timer", "_timerPlayerDisappeared"),
			Handler<ExceptionHandler>("ExceptionHandler"), Handler<BattleHandler>("BattleHandler", ""),
			Handler<ChatHandler>("ChatHandler"), Handler<ChallengeHandler>("ChallengeHandler", ""),
			Handler<PauseHandler>("PauseHandler", ""), Handler<MessageHandler>("MessageHandler"),
			Handler<LoginHandler>("LoginHandler", ""), Handler<ItemHandler>("ItemHandler"),
			Handler<BoardSetupHandler>("BoardSetupHandler")
		};
		GameObject manager = new GameObject("MultiplayerManager");
		manager.SetActive(false);
		manager.AddComponent<Services>();
		manager.AddComponent<SmartfoxComponent>();
		manager.AddComponent<MultiplayerManager>();
		manager.SetActive(true);
		foreach (GameObject handler in handlers) handler.SetActive(true);
	}

	/// <summary>An inactive object with the handler: a timer "" on the handler's object, any other in a child of that name.</summary>
	static GameObject Handler<T>(string name, params string[] timers) where T : Component
	{
		GameObject handler = new GameObject(name);
		handler.SetActive(false);
		foreach (string timer in timers)
		{
			GameObject holder = handler;
			if (timer != "")
			{
				holder = new GameObject(timer);
				holder.transform.SetParent(handler.transform, false);
			}
			holder.AddComponent<TimerComponent>();
		}
		handler.AddComponent<T>();
		return handler;
	}
}
