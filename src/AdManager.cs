using UnityEngine;

/// <summary>
/// Shows an ad before a battle level: ShowAdBeforeLevel keeps the level and has the ad scene loaded
/// (OnLoadLevel), whose OpenUpsell plays the ad through ShowAdVideo and then calls OnContinue, which
/// hands the level on through OnContinueAfterAd. A player holding a remove-ads item that has not
/// expired, or a business model without ads, goes on to the level at once.
/// </summary>
public class AdManager : Singleton<AdManager>
{
	public const string AD_LEVEL = "AdScene";

	public delegate void AdFinishedDelegate(bool success);
	public AdFinishedDelegate OnAdFinished;

	public delegate void LevelDelegate(string levelName);
	public LevelDelegate OnLoadLevel;
	public LevelDelegate OnContinueAfterAd;

	public delegate void VoidDelegate();
	public VoidDelegate OnShowAd;

	private string _levelToStart = string.Empty;

	public void ShowAdBeforeLevel(string levelName)
	{
		_levelToStart = levelName;
		if (!AdsAllowed()) {
			Debug.Log("AdManager; ShowAdBeforeLevel; no ad before " + levelName);
			OnContinue();
			return;
		}

		Debug.Log("AdManager; ShowAdBeforeLevel; loading the ad before " + levelName);
		if (OnLoadLevel != null) {
			OnLoadLevel(AD_LEVEL);
		}
	}

	/// <summary>
	/// The game's sound is muted while the ad plays; OnShowAd comes first, so a listener can keep
	/// the sound settings to put back when OnAdFinished tells the ad is over.
	/// </summary>
	public void ShowAdVideo()
	{
		if (OnShowAd != null) {
			OnShowAd();
		}
		if (SoundEngine.HasInstance()) {
			SoundEngine.Instance.MuteMusic = true;
			SoundEngine.Instance.MuteAudio = true;
		}
		AdNetwork.Show(AdFinished);
	}

	private void AdFinished(bool success)
	{
		Debug.Log("AdManager; AdFinished; success = " + success);
		if (OnAdFinished != null) {
			OnAdFinished(success);
		}
	}

	/// <summary>
	/// Goes on to the level kept by ShowAdBeforeLevel, once; with no level kept nothing happens.
	/// </summary>
	public void OnContinue()
	{
		if (_levelToStart == string.Empty) {
			return;
		}
		string levelName = _levelToStart;
		_levelToStart = string.Empty;
		if (OnContinueAfterAd != null) {
			OnContinueAfterAd(levelName);
		}
	}

	/// <summary>
	/// The remove-ads shop closed: a level waiting for its ad starts at once if the player now
	/// holds a remove-ads item.
	/// </summary>
	public void OnShopClosed()
	{
		if (_levelToStart != string.Empty && !AdsAllowed()) {
			OnContinue();
		}
	}

	public void ClearLevelToStart()
	{
		_levelToStart = string.Empty;
	}

	private bool AdsAllowed()
	{
		if (GameModel.Instance.BusinessModel != BusinessModelType.FreeWithAds) {
			return false;
		}
		return ItemHandler.Instance.PlayerHasRemoveAdsItem() == null;
	}
}
