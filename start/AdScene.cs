// The ad scene AdManager loads before a battle level (the engine's part, as Scenes.cs): the objects the
// scene holds for the code to find. The persistent managers come with the scene the player came from.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// An InterfaceManager for the loader, its top bar hidden until a battle shows it, and OpenUpsell,
	/// which finds the InterfaceManager as it wakes and plays the ad.
	/// </summary>
	static void AdScene()
	{
		CameraAndEventSystem();
		GameObject interfaceManager = new GameObject("InterfaceManager");
		GameObject topbar = new GameObject("topbar");
		topbar.SetActive(false);
		topbar.transform.SetParent(interfaceManager.transform, false);
		interfaceManager.AddComponent<InterfaceManager>();
		new GameObject("OpenUpsell").AddComponent<OpenUpsell>();
	}
}
