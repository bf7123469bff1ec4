/*
 * Runs the pre-battle setup screen. Show records analytics, opens the menu, requests board setups
 * and starts a pulsing animation on InfoText. Loading events from BoardSetupHanlder show and hide
 * the loader, and the game-start event closes the menu, while Update shows the remaining setup
 * time each frame. Confirming through the battle button, the close button or ForceBattleStart
 * turns currFormationId into a formation type string and passes it to OnStartBattle. It then
 * disables Load and Save and swaps the ready button for the ready text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleFormationMenu : MenuBase
{
    public delegate void SavePressedDelegate();
    public delegate void LoadPressedDelegate();
    public delegate void StartBattleDelegate(string formationType);
    public delegate void MainMenuClickedDelegate();

    public SavePressedDelegate OnSavePressed;
    public LoadPressedDelegate OnLoadPressed;
    public StartBattleDelegate OnStartBattle;
    public MainMenuClickedDelegate OnMainMenuClicked;

    public MultiLanguageComponent[] BattleTypeList;

    public GameObject InfoText;
    public MultiLanguageComponent setupTimer;
    public Loader loader;

    private int currFormationId = 0;
    private int originalFormationId = 0;
    private string currFormation = string.Empty;
    private bool _animateInfoText = true;
    private bool _endedSmall = false;
    public Button LoadBtn;
    public Button SaveBtn;
    
    [SerializeField]
    private Sprite _greenReadyButtonSprite;
    [SerializeField]
    private GameObject _readyButton;
    [SerializeField]
    private GameObject _readyText;

    void Start ()
    {
        // Subscribed in Start and removed in OnDestroy.
        MultiplayerManager.BoardSetupHanlder.OnSetupLoaded += OnBoardSetupLoaded;
        MultiplayerManager.BoardSetupHanlder.OnSetupLoading += OnBoardSetupLoading;
        MultiplayerManager.Battle.OnGameStarted += GameStarted;
	}

    void GameStarted()
    {
        Close();
    }

    void OnDestroy()
    {
        MultiplayerManager.BoardSetupHanlder.OnSetupLoaded -= OnBoardSetupLoaded;
        MultiplayerManager.BoardSetupHanlder.OnSetupLoading -= OnBoardSetupLoading;
        MultiplayerManager.Battle.OnGameStarted -= GameStarted;
    }

    void OnBoardSetupLoading()
    {
        Debug.Log("BattleFormationMenu; OnBoardSetupLoading");
        loader.Show(string.Empty, true);
    }

    void OnBoardSetupLoaded(BoardSetupItem boardSetupItem, List<UnitInfoObject> unitList)
    {
        Debug.Log("BattleFormationMenu; OnBoardSetupLoaded");
        loader.Hide();
    }

    public void Show()
    {
        ApiManager.AnalyticsAPI.Track("Flow:SetupPicesMenu:Show");

        // When the elapsed value is under 300, an extra event is tracked before the regular one.
        if (Singleton<ApplicationManager>.Instance.GetTimeElapsedAfterInstall() < 300)
        {
            ApiManager.AnalyticsAPI.Track("FIRST5MIN_MakeSetup");
        }
        ApiManager.AnalyticsAPI.Track("MakeSetup");

        Open();
        MultiplayerManager.BoardSetupHanlder.GetBoardSetups(new BoardSetupItem());

        int BattleTypeListLength = BattleTypeList.Length;

        // Both flags are reset before the pulse starts, so a stop requested during an earlier
        // showing does not block the new animation.
        _endedSmall = false;
        _animateInfoText = true;
        AnimateInfoTextBigger();
    }

    public void Update()
    {
        // The time left is truncated to whole units before formatting, e.g. 12.9 is shown as 12.
        float battleTimeLeft = MultiplayerManager.Battle.setupTimer.GetTimeLeft();
        string battleTimeLeftString = StrategoUtil.GetTimeString((int)battleTimeLeft);
        setupTimer.ShowText(battleTimeLeftString);
    }

    void AnimateInfoTextBigger()
    {
        // Bigger and Smaller call each other through iTween oncomplete callbacks named on this
        // gameObject, forming a loop: wait 0.8, grow to 1.05 over 0.2, then shrink to 1 over 0.2.
        if (!_animateInfoText) return;

        Hashtable ht = new Hashtable();
        ht.Add("scale", new Vector3(1.05f, 1.05f, 1));
        ht.Add("time", 0.2f);
        ht.Add("delay", 0.8f);
        ht.Add("oncomplete", "AnimateInfoTextSmaller");
        ht.Add("oncompletetarget", gameObject);
        ht.Add("easetype", iTween.EaseType.linear);
        iTween.ScaleTo(InfoText, ht);
    }

    void AnimateInfoTextSmaller()
    {
        // After a stop, Smaller still runs once more so the text ends at scale 1 and sets
        // _endedSmall; its completion calls Bigger, which then returns at once and ends the loop.
        if (!_animateInfoText && _endedSmall) return;

        Hashtable ht = new Hashtable();
        ht.Add("scale", new Vector3(1, 1, 1));
        ht.Add("time", 0.2f);
        ht.Add("oncomplete", "AnimateInfoTextBigger");
        ht.Add("oncompletetarget", gameObject);
        ht.Add("easetype", iTween.EaseType.linear);
        iTween.ScaleTo(InfoText, ht);

        if (!_animateInfoText)
        {
            _endedSmall = true;
        }
    }

    void StopAnimatingInfoText()
    {
        _animateInfoText = false;
    }

    public override void ClosePressed()
    {
        // Closing the menu counts as confirming the formation.
        BattleClicked();
    }

    string GetFormationType()
    {
        string formationType;

        // Ids 0 to 5 map to three types with the id appended, e.g. 4 gives BALANCED_4 and 3 gives
        // DEFENSIVE_3; any other id gives CUSTOM with no suffix.
        switch (currFormationId)
        {
            case 0:
            case 3:
                formationType = BattleFormationType.DEFENSIVE + "_" + currFormationId;
                break;
            case 1:
            case 4:
                formationType = BattleFormationType.BALANCED + "_" + currFormationId;
                break;
            case 2:
            case 5:
                formationType = BattleFormationType.AGGRESSIVE + "_" + currFormationId;
                break;
            default:
                formationType = BattleFormationType.CUSTOM;
                break;
        }

        return formationType;
    }

    public void BattleClicked()
    {
        ApiManager.AnalyticsAPI.Track("Flow:SetupPicesMenu:BattleClicked");

        Debug.Log("BattleFormationMenu; BattleClicked!!!");
        string formationType = GetFormationType();

        if (OnStartBattle != null)
        {
            OnStartBattle(formationType);
        }

        // After confirming, load and save stay disabled and the ready text replaces the button;
        // nothing in this class turns them back on.
        LoadBtn.interactable = false;
        SaveBtn.interactable = false;

        _readyButton.SetActive(false);
        _readyText.SetActive(true);
    }

    public void BackClicked()
    {
        OnMainMenuClicked();
    }

    public void OnUnitSwapped()
    {
        StopAnimatingInfoText();
    }

    public void ForceBattleStart()
    {
        BattleClicked();
    }

    public void SavePressed()
    {
        ApiManager.AnalyticsAPI.Track("Flow:SetupPicesMenu:SavePressed");
        if (OnSavePressed != null)
        {
            OnSavePressed();
        }
    }

    public void LoadPressed()
    {
        ApiManager.AnalyticsAPI.Track("Flow:SetupPicesMenu:LoadPressed");
        if (OnLoadPressed != null)
        {
            OnLoadPressed();
        }
        else
        {
            Debug.Log("NULL-LOADPRESSED");
        }
    }
}
