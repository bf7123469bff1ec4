using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu framework's rules that every menu's job rests on, through the game's own menus made as
/// InterfaceManager makes them.
/// </summary>
[Collection("Engine")]
public class MenuTests
{
	/// <summary>
	/// As InterfaceManager.CreateMenu: the prefab's clone under the menu holder, hidden until shown.
	/// </summary>
	static T CreateMenu<T>(string path, Transform menuHolder) where T : MenuBase
	{
		T menu = ((GameObject)Object.Instantiate(Resources.Load(path))).GetComponent<T>();
		menu.transform.SetParent(menuHolder, false);
		menu.gameObject.SetActive(false);
		return menu;
	}

	[Fact]
	public void OpenShowsTheMenuOnTopWithItsPanelRestoredAndCloseHidesItTellingOnce()
	{
		Engine.Reset();
		List<string> opened = new List<string>(), closed = new List<string>();
		MenuBase.MenuDelegate onOpen = opened.Add, onClose = closed.Add;
		MenuBase.OnMenuOpen += onOpen;
		MenuBase.OnMenuClose += onClose;
		try
		{
			Transform holder = new GameObject("menuHolder").transform;
			GuideMenu guide = CreateMenu<GuideMenu>("Menus/GuideMenu", holder);
			CreateMenu<GuideMenu>("Menus/GuideMenu", holder).Show();
			// The attack animation's close tween leaves a panel shrunk to nothing.
			guide.menu.transform.localScale = Vector3.zero;

			guide.Show();
			Engine.Run(1f);

			Assert.True(guide.gameObject.activeInHierarchy);
			Assert.Equal(holder.childCount - 1, guide.transform.GetSiblingIndex());
			Assert.Equal(Vector3.one, guide.menu.transform.localScale);
			Assert.Equal(new[] { "GuideMenu(Clone)", "GuideMenu(Clone)" }, opened);

			guide.ClosePressed();
			guide.Close();

			Assert.False(guide.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "GuideMenu(Clone)" }, closed);
		}
		finally
		{
			MenuBase.OnMenuOpen -= onOpen;
			MenuBase.OnMenuClose -= onClose;
		}
	}
}
