/*
 * A shop tile that serves either as a selectable owned avatar or as an item for sale. The
 * AvatarItem overload hides every price, description and buy-button part, shows the check box,
 * stores the avatar id and sets the image and icon size. The general overload hides the check box,
 * check and overlay, then hands the rest to ShopMenuItem.Init. Select toggles the check and swaps
 * the background between the white and normal sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarMenuItem2 : ShopMenuItem
{
    private int _avatarId;

    public AvatarScript avatar;
    public Image check;
    public Image checkBox;
    public Image overlay;
    public Vector2 avtarSize;

    public void Init(AvatarItem avatarItem)
    {
        _item = avatarItem;
        _overLayButton.enabled = true;
        _description.gameObject.SetActive(false);
        _amount.gameObject.SetActive(false);
        _moneyButtonText.gameObject.SetActive(false);
        _moreButtonText.gameObject.SetActive(false);
        _battleCoinButtonText.gameObject.SetActive(false);
        _bottomText.gameObject.SetActive(false);
        _moneyButton.gameObject.SetActive(false);
        _battleCoinsButton.gameObject.SetActive(false);
        _moreButton.gameObject.SetActive(false);
        checkBox.gameObject.SetActive(true);

        // AvatarId is assigned only in this overload; the shop overload leaves it unchanged.
        _avatarId = avatarItem.itemId;
        avatar.SetImage(avatarItem.avatarImageId);
        // Icon size comes from the serialized avtarSize field.
        _icon.rectTransform.sizeDelta = new Vector2(avtarSize.x, avtarSize.y);
    }

    public override void Init(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomtext = "", bool clickable = true )
    {
        checkBox.gameObject.SetActive(false);
        check.gameObject.SetActive(false);
        overlay.gameObject.SetActive(false);
        base.Init(item, itemImageId, amount, description, buttonText, bottomtext, clickable);
    }

    public int AvatarId { get { return _avatarId; } }

    public void Select(bool select)
    {
        check.gameObject.SetActive(select);
        if(select)
        {
            _background.sprite = _backgroundWhite;
        }
        else
        {
            _background.sprite = _backgroundNormal;
        }
    }
}
