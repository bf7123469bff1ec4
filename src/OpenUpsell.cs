/*
 * Plays a video ad through AdManager when the component wakes, and loads the next level when
 * AdManager signals to continue. A run counter kept in PlayerPrefs under AdsCount decides whether
 * an intro text and a 2.5-second wait come first. Mute settings are read when the ad shows and
 * written back when it finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OpenUpsell : MonoBehaviour
{
	private InterfaceManager _interfaceManager;
	public Image BlackOverlay;
	public Text adsIntroText;

	bool _previousMuteAudio;
	bool _previousMuteMusic;

	#region private methods

	#region MonoBehaviourInherited
	private void Awake()
	{
		_interfaceManager = FindObjectOfType<InterfaceManager>();
		HandleListeners(true);
		// The getter returns 0 when the key is missing, so the first run stores 1.
		AdsCount++;
		var delay = 0f;

		adsIntroText.gameObject.SetActive(false);
		// Runs 1 to 5 show the intro and wait 2.5 seconds; from the sixth run on, the ad is
		// requested with no wait.
		if (AdsCount <= 5)
		{
			adsIntroText.gameObject.SetActive(true);
			delay = 2.5f;
		}

		StartCoroutine(ShowDelayedAds(delay));
	}

	private void Start()
	{
	}

	#endregion MonoBehaviourInherited

	int AdsCount
	{
		get
		{
			var value = 0;

			if (PlayerPrefs.HasKey("AdsCount"))
			{
				value = PlayerPrefs.GetInt("AdsCount");
			}

			return value;
		}

		set
		{
			PlayerPrefs.SetInt("AdsCount", value);
		}
	}

	private IEnumerator ShowDelayedAds(float delay)
	{
		yield return new WaitForSeconds(delay);
		AdManager.Instance.ShowAdVideo();
	}

	protected virtual void HandleListeners(bool add)
	{
		if (add)
		{
			AdManager.Instance.OnContinueAfterAd += ContinueStartingBattle;
			AdManager.Instance.OnAdFinished += OnAdFinished;
			AdManager.Instance.OnShowAd += OnShowAd;
		}
		else
		{
			AdManager.Instance.OnContinueAfterAd -= ContinueStartingBattle;
			AdManager.Instance.OnAdFinished -= OnAdFinished;
			AdManager.Instance.OnShowAd -= OnShowAd;
		}
	}

	private void OnShowAd()
	{
		BlackOverlay.gameObject.SetActive(false);
		// If OnAdFinished fires without this having run, both fields are still false and both mute
		// flags are cleared.
		_previousMuteMusic = SoundEngine.Instance.MuteMusic;
		_previousMuteAudio = SoundEngine.Instance.MuteAudio;
	}

	private void ContinueStartingBattle(string _levelName)
	{
		// Resets the challenge type and leaves the multiplayer room before the level load starts.
		MultiplayerManager.Battle.ChallangeType = ChallangeTypes.NONE;
		Singleton<MultiplayerManager>.Instance.LeaveRoom();
		LoadLevel(_levelName);
	}

	protected virtual void LoadLevel(string levelName)
	{
		GameModel.Instance.LevelToLoad = levelName;
		_interfaceManager.ShowLoader();
		Application.LoadLevelAsync(levelName);
	}

	private void OnAdFinished(bool success)
	{
		AdManager.Instance.OnContinue();
		SoundEngine.Instance.MuteMusic = _previousMuteMusic;
		SoundEngine.Instance.MuteAudio = _previousMuteAudio;
	}

	public void OnStuckInLevel()
	{
		AdManager.Instance.OnContinue();
	}

	#endregion private methods

	private void Update()
	{

	}

	private void OnDestroy()
	{
		// Pairs with the subscriptions made in Awake.
		HandleListeners(false);
	}
}
