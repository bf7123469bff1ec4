
/*
 * Pause screen in which each button closes the menu first and then raises its matching delegate if
 * one is set. The menu holds no state and does nothing else on a press, so the listeners decide
 * what main menu, options, guide, draw offer, achievements and retry do.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MenuBase {
	public delegate void MainMenuClickedDelegate();
	public MainMenuClickedDelegate OnMainMenuClicked;

	public delegate void OptionCLickedDelegate();
	public OptionCLickedDelegate OnOptionCLicked;

	public delegate void GuideClickedDelegate();
	public GuideClickedDelegate OnGuideClicked;

	public delegate void OfferDrawClickedDelegate();
	public OfferDrawClickedDelegate OnOfferDrawClicked;

	public delegate void AchievementsClickedDelegate();
	public AchievementsClickedDelegate OnAchievementsClicked;

	public delegate void RetryClickedDelegate();
	public RetryClickedDelegate OnRetryClicked;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Opens without any preparation, since the menu shows no data.
	/// </summary>
	public void Show(){
		Open ();
	}

	public void MainMenuClicked(){
		Close ();
		if (OnMainMenuClicked != null) {
			OnMainMenuClicked ();
		}
	}

	public void OptionsClicked(){
		Close ();
		if (OnOptionCLicked != null) {
			OnOptionCLicked ();
		}
	}

	public void GuideClicked(){
		Close ();
		if (OnGuideClicked != null) {
			OnGuideClicked ();
		}
	}

	public void OfferDrawClicked(){
		Close ();
		if (OnOfferDrawClicked != null) {
			OnOfferDrawClicked ();
		}
	}

	public void AchievementsClicked(){
		Close ();
		if (OnAchievementsClicked != null) {
			OnAchievementsClicked ();
		}
	}


	public void RetryClicked(){
		Close ();
		if (OnRetryClicked != null) {
			OnRetryClicked ();
		}
	}
}
