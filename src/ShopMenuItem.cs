/*
 * Represents one row of a shop list. Init fills the icon, amount, description and at most one
 * footer element from an item, and Pressed reports the item stored by the last Init to OnPressed
 * subscribers. Rows can be initialized more than once, so Init first hides all three buttons and
 * the bottom text before it enables the one it needs.
 */
using UnityEngine;
using UnityEngine.UI;


public class ShopMenuItem : MonoBehaviour {

	public ShopMenuItem.PressedDelegate OnPressed;

	[SerializeField]
	protected Image _icon;

	[SerializeField]
	protected Image _background;

	[SerializeField]
	protected Text _amount;

	[SerializeField]
	protected Text _description;

	[SerializeField]
	protected Text _moneyButtonText;

	[SerializeField]
	protected Text _moreButtonText;

	[SerializeField]
	protected Text _battleCoinButtonText;

	[SerializeField]
	protected Text _bottomText;

	[SerializeField]
	protected Button _moneyButton;

	[SerializeField]
	protected Button _battleCoinsButton;

	[SerializeField]
	protected Button _moreButton;

	[SerializeField]
	protected Button _overLayButton;

	[SerializeField]
	protected Item _item;

	[SerializeField]
	protected Sprite _backgroundNormal;

	[SerializeField]
	protected Sprite _backgroundBattleCoins;

	[SerializeField]
	protected Sprite _backgroundWhite;

    public virtual void Init(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomtext = "", bool clickable = true) {
        this._item = item;
        // The clickable flag only switches the overlay button's enabled state; the footer buttons
        // are handled separately below.
        this._overLayButton.enabled = clickable;
        if (item.itemType == 1) {
            Sprite sprite = Singleton<ItemLibrary>.Instance.GetSprite(itemImageId, item.itemType);
            this._icon.sprite = sprite;
            // The icon is sized to the sprite's own pixel rect. When the library returns null, the
            // icon is left without a sprite and keeps its previous size.
            if (sprite != null) {
                this._icon.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
        else {
            Sprite sprite2 = Singleton<ItemLibrary>.Instance.GetSprite(itemImageId, item.itemType);
            this._icon.sprite = sprite2;
            if (sprite2 != null) {
                this._icon.rectTransform.sizeDelta = new Vector2(sprite2.rect.width, sprite2.rect.height);
            }
        }
        this._amount.text = amount;
        this._description.text = description;
        this._moneyButton.gameObject.SetActive(false);
        this._moreButton.gameObject.SetActive(false);
        this._battleCoinsButton.gameObject.SetActive(false);
        this._bottomText.gameObject.SetActive(false);
        // A non-empty bottom text replaces every button. Otherwise type 6 shows the money button
        // with buttonText, type 102 shows a localized "MORE" button and ignores buttonText, and
        // every other type shows the battle-coin button with buttonText.
        if (bottomtext != string.Empty) {
            this._bottomText.gameObject.SetActive(true);
            this._bottomText.text = bottomtext;
        }
        else {
            switch (item.itemType) {
                case 6:
                    this._moneyButton.gameObject.SetActive(true);
                    this._moneyButtonText.text = buttonText;
                    break;
                case 102:
                    this._moreButton.gameObject.SetActive(true);
                    this._moreButtonText.text = LanguageManager.Instance.GetText("MORE");
                    break;
                default:
                    this._battleCoinsButton.gameObject.SetActive(true);
                    this._battleCoinButtonText.text = buttonText;
                    break;
            }
        }
        // The battle-coin background is used for every type 6 item and for the type 102 item whose
        // id is 6. Every other item gets the normal background.
        if (item.itemType == 6 || (item.itemType == 102 && item.itemId == 6)) {
            this._background.sprite = this._backgroundBattleCoins;
        }
        else {
            this._background.sprite = this._backgroundNormal;
        }
    }

    public virtual void Pressed() {
        // When nobody has subscribed, a press does nothing.
        if (this.OnPressed != null) {
            this.OnPressed(this._item);
        }
    }

    public delegate void PressedDelegate(Item item);
}
