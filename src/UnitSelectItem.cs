/*
 * A shop row that can also serve as a tickable unit-style tile. The one-argument Init turns it
 * into a tile: every shop text and button is hidden, the check box is shown, and the unit id is
 * recorded. The overriding shop Init switches the tick elements off before running the normal shop
 * setup. Select then shows or hides the tick and swaps the background between the white and normal
 * sprites.
 */
using UnityEngine;
using UnityEngine.UI;


public class UnitSelectItem : ShopMenuItem {
	private int _unitId;

	public Image check;
	public Image checkBox;
	public Image overlay;

	/// <summary>
	/// The background sprite is not set here. It keeps its last value until Select runs, and
	/// UnitSelectMenu calls Select on every row right after it builds them.
	/// </summary>
	public void Init(Item item) {
		this._item = item;
		this._overLayButton.enabled = true;
		this.overlay.gameObject.SetActive(false);
		this._description.gameObject.SetActive(false);
		this._amount.gameObject.SetActive(false);
		this._moneyButtonText.gameObject.SetActive(false);
		this._moreButtonText.gameObject.SetActive(false);
		this._battleCoinButtonText.gameObject.SetActive(false);
		this._bottomText.gameObject.SetActive(false);
		this._moneyButton.gameObject.SetActive(false);
		this._battleCoinsButton.gameObject.SetActive(false);
		this._moreButton.gameObject.SetActive(false);
		this.checkBox.gameObject.SetActive(true);
        _unitId = item.itemId;
		// The tile image is looked up by the item id as text, with the same rect-based sizing that
		// shop rows use.
		Sprite sprite = Singleton<ItemLibrary>.Instance.GetSprite(item.itemId.ToString(), item.itemType);
		this._icon.sprite = sprite;
		if(sprite != null) {
			this._icon.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	/// <summary>
	/// A shop-style row hides the tick elements first, so a reused selectable row stops looking
	/// selectable, and takes its own unit id, so a reused row is not ticked for its old one.
	/// </summary>
	public override void Init(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomtext = "", bool clickable = true) {
		_unitId = item.itemId;
		this.checkBox.gameObject.SetActive(false);
		this.check.gameObject.SetActive(false);
		this.overlay.gameObject.SetActive(false);
		base.Init(item, itemImageId, amount, description, buttonText, bottomtext, clickable);
	}

	public int UnitId {
		get {
			return this._unitId;
		}
	}

	/// <summary>
	/// Both the tick and the background depend only on the argument, so calling Select again with
	/// the same value changes nothing.
	/// </summary>
	public void Select(bool select) {
		this.check.gameObject.SetActive(select);

		if(select){
			this._background.sprite = _backgroundWhite;
		}else{
			this._background.sprite = _backgroundNormal;
		}
	}
}
