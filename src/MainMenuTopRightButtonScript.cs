using UnityEngine;

/// <summary>
/// The buttons at the main menu's top right; the tutorial button shows only beside the login start menu.
/// </summary>
public class MainMenuTopRightButtonScript : MonoBehaviour
{
	public GameObject tutorialButton;

	public void ShowTutorialButton(bool show)
	{
		tutorialButton.SetActive(show);
	}
}
