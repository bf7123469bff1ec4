using UnityEngine;

/// <summary>
/// The loader over the battle level while its opponent is found: first searching, with a button
/// that stops the search, then the opponent found. Its remove-ads button offers the remove-ads
/// upsell. The buttons are handed on through OnAbortSearchClicked and OnRemoveAdsClicked.
/// </summary>
public class StartBattleLoader : MonoBehaviour
{
	public enum Fase { searching, opponentFound }

	public delegate void VoidDelegate();
	public VoidDelegate OnAbortSearchClicked;
	public VoidDelegate OnRemoveAdsClicked;

	public GameObject searching;
	public GameObject opponentFound;

	public void Show(Fase fase)
	{
		searching.SetActive(fase == Fase.searching);
		opponentFound.SetActive(fase == Fase.opponentFound);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void AbortSearchPressed()
	{
		if (OnAbortSearchClicked != null)
		{
			OnAbortSearchClicked();
		}
	}

	public void RemoveAdsPressed()
	{
		if (OnRemoveAdsClicked != null)
		{
			OnRemoveAdsClicked();
		}
	}
}
