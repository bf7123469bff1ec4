using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar under the shop menus with the player's battle coins. TweenIn slides it up into view;
/// TweenOut slides it down and hides it. A change of the balance counts to the new amount. Pressing
/// the coins asks for the battle coin shop through OnCoinsPressed, once until OnCoinShopClosed.
/// </summary>
public class BottomBar : MonoBehaviour
{
	public delegate void CoinsPressedDelegate(int itemType);
	public CoinsPressedDelegate OnCoinsPressed;

	public Text coinAmount;

	private const float TweenTime = 0.3f;
	private Vector2 _shownPosition;
	private float _shownAmount;
	private bool _coinShopOpen;

	void Awake()
	{
		_shownPosition = ((RectTransform)transform).anchoredPosition;
	}

	/// <summary>
	/// A time of 0, or a hidden bar, shows the amount at once.
	/// </summary>
	public void ChangeCoinAmount(int amount, float time)
	{
		iTween.Stop(coinAmount.gameObject);
		if (time <= 0f || !coinAmount.gameObject.activeInHierarchy)
		{
			UpdateCoinAmount(amount);
			return;
		}
		iTween.ValueTo(coinAmount.gameObject, iTween.Hash("from", _shownAmount, "to", (float)amount, "time", time,
			"onupdate", "UpdateCoinAmount", "onupdatetarget", gameObject, "easetype", iTween.EaseType.easeOutCubic));
	}

	public void TweenIn()
	{
		RectTransform rect = (RectTransform)transform;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			rect.anchoredPosition = HiddenPosition;
		}
		Slide(_shownPosition, null);
	}

	public void TweenOut()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		Slide(HiddenPosition, "Hide");
	}

	public void CoinsPressed()
	{
		if (_coinShopOpen)
		{
			return;
		}
		_coinShopOpen = true;
		if (OnCoinsPressed != null)
		{
			OnCoinsPressed(ItemType.BattleCoins);
		}
	}

	public void OnCoinShopClosed()
	{
		_coinShopOpen = false;
	}

	private Vector2 HiddenPosition
	{
		get
		{
			return _shownPosition - new Vector2(0f, ((RectTransform)transform).rect.height);
		}
	}

	private void Slide(Vector2 to, string oncomplete)
	{
		iTween.Stop(gameObject);
		Hashtable args = iTween.Hash("from", ((RectTransform)transform).anchoredPosition, "to", to, "time", TweenTime,
			"onupdate", "UpdatePosition", "easetype", iTween.EaseType.easeOutCubic);
		if (oncomplete != null)
		{
			args.Add("oncomplete", oncomplete);
		}
		iTween.ValueTo(gameObject, args);
	}

	private void UpdatePosition(Vector2 position)
	{
		((RectTransform)transform).anchoredPosition = position;
	}

	private void Hide()
	{
		gameObject.SetActive(false);
	}

	private void UpdateCoinAmount(float amount)
	{
		_shownAmount = amount;
		coinAmount.text = Mathf.RoundToInt(amount).ToString();
	}
}
