// The scene builders: each creates what its scene holds for the game's code to find (shared/DESIGN.md).
// It is the engine's part and no more: no game logic lives here.
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene(AdManager.AD_LEVEL, AdScene);
		Engine.RegisterScene("MPMainMenu", MainMenuScene);
		Levels();
	}

	/// <summary>The battle levels and the tutorial (LevelScenes.cs, in the build once the levels compile).</summary>
	static partial void Levels();

	/// <summary>The persistent managers are made only where they are not alive yet.</summary>
	static T Manager<T>(string name) where T : Component
	{
		T alive = Object.FindObjectOfType<T>();
		return alive != null ? alive : new GameObject(name).AddComponent<T>();
	}

	/// <summary>What every scene holds for the engine: the main camera and the UI's event system.</summary>
	static void CameraAndEventSystem()
	{
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
	}

	/// <summary>
	/// A manager that does not keep itself across scene loads (LanguageManager, SaveAndLoad) lives on a
	/// child of a kept manager's object, so it lives as long.
	/// </summary>
	static T Kept<T>(string name, Component keeper) where T : Component
	{
		T alive = Object.FindObjectOfType<T>();
		if (alive != null) return alive;
		GameObject go = new GameObject(name);
		go.transform.SetParent(keeper.transform, false);
		return go.AddComponent<T>();
	}

	static void MainMenuScene()
	{
		CameraAndEventSystem();
		Manager<SoundEngine>("SoundEngine");
		GameModel gameModel = Manager<GameModel>("GameModel");
		Manager<UnitSetupGenerator>("UnitSetupGenerator");
		Kept<SaveAndLoad>("SaveAndLoad", gameModel);
		Manager<ApplicationManager>("ApplicationManager");
		Manager<ResizeManager>("ResizeManager");
		Kept<LanguageManager>("LanguageManager", gameModel);
		Manager<EventManager>("EventManager");
		Manager<ItemLibrary>("ItemLibrary");
		Manager<AdManager>("AdManager");
		Manager<StrategoAPI>("StrategoAPI");
		Multiplayer();
		// After MultiplayerManager: the flag library listens to Services as it wakes.
		Manager<ResourcePool>("ResourcePool");
		Manager<FlagLibrary>("FlagLibrary");
		MainMenuObjects();
	}

	/// <summary>MultiplayerManager, Services, SmartfoxComponent and the handlers (MultiplayerScene.cs, in the build once they compile).</summary>
	static partial void Multiplayer();
}
