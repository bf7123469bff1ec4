/*
 * Pause menu during a battle that offers pause, draw offer, surrender, guide and options. Each
 * action closes the menu and then calls its listener, and every click is tracked in analytics.
 * Pauses and draw offers are capped at three by counts read from the multiplayer services, which
 * Show displays as n/3.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameMenu : MenuBase
{
	//PUBLIC MEMBERS
	public delegate void PauseBattleClickedDelegate();
	public PauseBattleClickedDelegate OnPauseBattleClicked;

	public delegate void OfferDrawClickedDelegate();
	public OfferDrawClickedDelegate OnOfferDrawClicked;

	public delegate void SurrenderClickedDelegate();
	public SurrenderClickedDelegate OnSurrenderClicked;

	public delegate void GuideClickedDelegate();
	public GuideClickedDelegate OnGuideClicked;

	public delegate void OptionsClickedDelegate();
	public OptionsClickedDelegate OnOptionsClicked;

	public MultiLanguageComponent PauseTimes;
	public MultiLanguageComponent DrawTimes;
	public Image pauseBtnImg;
	public Image offerADrawBtnImg;
	public Button pauseBtn;
	public Button drawBtn;


	
	//UNITY FUNCTIONS--------------------------
	void Start () 
	{

	}

	void Update () 
	{
	
	}

	//PUBLIC FUNCTIONS------------------------
	public void Show(){

		PauseTimes.ShowText(MultiplayerManager.PauseHandler.PauseCount.ToString() + "/3");
		// At three pauses the image is dimmed to half alpha and the Button component is disabled
		// so it ignores clicks; a PauseCount of 3 shows 3/3.
		if(MultiplayerManager.PauseHandler.PauseCount >= 3){
			
			Color c = pauseBtnImg.color;
			c.a = 0.5f;
			pauseBtnImg.color = c;

			pauseBtn.enabled = false;			
		}

		// Same cap as for pauses, using the battle's draw count.
		DrawTimes.ShowText(MultiplayerManager.Battle.DrawCount.ToString() + "/3");
		if(MultiplayerManager.Battle.DrawCount >= 3){

			Color c = offerADrawBtnImg.color;
			c.a = 0.5f;
			offerADrawBtnImg.color = c;

			drawBtn.enabled = false;
		}

		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:Show",1);
		Open();
	}

	public void PauseClicked(){
		
		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:Pause",1);
		// The click is tracked before this check, so a capped click is still counted but leaves
		// the menu open and notifies no listener.
		if(MultiplayerManager.PauseHandler.PauseCount >= 3){
			return;
		}
		Close();

		if (OnPauseBattleClicked != null)
			OnPauseBattleClicked();
	}

	public void OfferDrawClicked(){
		
		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:OfferDraw",1);
		// Same early return as for pauses once three draws have been offered.
		if(MultiplayerManager.Battle.DrawCount >= 3){
			return;
		}


		Close();

		if (OnOfferDrawClicked != null)
			OnOfferDrawClicked();
	}

	public void SurrenderClicked(){
		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:Surrender",1);
		
		Close();
		
		if (OnSurrenderClicked != null)
			OnSurrenderClicked();
		
	}

	public void GuideClicked () {
		Close();
		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:Guide",1);
		if(OnGuideClicked != null)
			OnGuideClicked();
	}

	public void OptionsClicked () {

		Close();
		ApiManager.AnalyticsAPI.Track("Flow:GamePauseMenu:Options",1);
		if(OnOptionsClicked != null)
			OnOptionsClicked();
	}
}
