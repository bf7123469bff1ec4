/*
 * Shows a purchase confirmation with an icon and a localized description for a bought Item, then
 * opens the menu. The icon key depends on the item type: avatars, unit styles and battlefields
 * build it from itemId, while setup slots, battle coins and ad removal use the position of the
 * first ItemHandler entry whose cost equals the item's cost. The text fills the placeholders of a
 * localized template with the amount or a localized noun. Unknown types log an error, keep the
 * sprite for key "1" and show an empty description.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PurchaseSuccesMenu : MenuBase
{
	public Image _icon;
	public MultiLanguageComponent itemDescriptionText;


	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void Show(Item item)
	{
		ShowImage(item);
		SetText(item);
		Open();

	}

	private void ShowImage(Item item)
	{
		// Fallback sprite, kept for item types the switch does not handle.
		Sprite sprite = Singleton<ItemLibrary>.Instance.GetSprite("1", item.itemType);
		// Counts list entries passed before a cost match; only one case runs per call, so it
		// starts at 0 each time.
		int itemId = 0;
		switch (item.itemType)
		{
			case ItemType.SETUP_SLOT:
				List<BoardSetupSlotItem> setupSlots = Singleton<ItemHandler>.Instance.SlotItems;

				for (int i = 0; i < setupSlots.Count; i++)
				{
					Debug.Log("SetupSlotShopMenu " + setupSlots[i].itemId + " cost= " + setupSlots[i].cost);
					// Matches on cost, not itemId: with costs 100, 250 and 500 and item.cost 250,
					// the loop stops at index 1 and the key is "1".
					if (setupSlots[i].cost == item.cost)
					{
						break;
					}
					// With no matching cost the loop ends with itemId equal to the list count, one
					// past the last index.
					itemId++;
				}
				sprite = Singleton<ItemLibrary>.Instance.GetSprite(itemId.ToString(), item.itemType);
				break;

			case ItemType.AVATAR:
				sprite = Singleton<ItemLibrary>.Instance.GetSprite(item.itemId.ToString(), item.itemType);
				break;

			case ItemType.UNITSTYLE:
				// Unit styles and battlefields use the small_ sprite variant of their itemId.
				sprite = Singleton<ItemLibrary>.Instance.GetSprite("small_" + item.itemId.ToString(), item.itemType);
				break;

			case ItemType.BATTLEFIELD:
				sprite = Singleton<ItemLibrary>.Instance.GetSprite("small_" + item.itemId.ToString(), item.itemType);
				break;

			case ItemType.BATTLECOINS:
				List<BattleCoinsItem> battleCoins = Singleton<ItemHandler>.Instance.BattleCoinsItems;
				for (int i = 0; i < battleCoins.Count; i++)
				{
					Debug.Log("SetupSlotShopMenu " + battleCoins[i].itemId + " cost= " + battleCoins[i].cost);
					if (battleCoins[i].cost == item.cost)
					{
						break;
					}
					itemId++;
				}
				sprite = Singleton<ItemLibrary>.Instance.GetSprite(itemId.ToString(), item.itemType);
				break;
			case ItemType.REMOVE_ADS:

				List<RemoveAdsItem> adItems = Singleton<ItemHandler>.Instance.RemoveAdsItems;

				for (int i = 0; i < adItems.Count; i++)
				{
					Debug.Log("SetupSlotShopMenu " + adItems[i].itemId + " cost= " + adItems[i].cost);
					if (adItems[i].cost == item.cost)
					{
						break;
					}
					itemId++;
				}
				sprite = Singleton<ItemLibrary>.Instance.GetSprite(itemId.ToString(), item.itemType);
				break;
			default:
				Debug.LogError("PurchaseSuccesMenu; no icon found for itemType: " + item.itemType);
				break;
		}

		// A null sprite is still assigned, but the size is left unchanged.
		_icon.sprite = sprite;
		if (sprite != null)
		{
			// Sizes the Image to the sprite's own rect, so a 128 by 96 sprite gives a 128 by 96
			// image.
			_icon.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	private void SetText(Item item)
	{
		Debug.Log("PurchaseSuccesMenu; SetText; item.itemType = " + item.itemType + ", item.amount = " + item.amount);
		string itemDescription = string.Empty;

		switch (item.itemType)
		{
			case ItemType.SETUP_SLOT:
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_TEXT");
				// The template holds [amount] and [itemType] markers; counted items put the number
				// in [amount].
				itemDescription = itemDescription.Replace("[amount]", item.amount.ToString());
				itemDescription = itemDescription.Replace("[itemType]", LanguageManager.Instance.GetText("NEW_SETUP_SLOTS"));
				break;

			case ItemType.AVATAR:
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_TEXT");
				// Single items put the text for the THIS key in [amount] instead of a number.
				itemDescription = itemDescription.Replace("[amount]", LanguageManager.Instance.GetText("THIS"));
				itemDescription = itemDescription.Replace("[itemType]", LanguageManager.Instance.GetText("AVATAR"));
				break;
			case ItemType.BATTLECOINS:
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_TEXT");
				itemDescription = itemDescription.Replace("[amount]", item.amount.ToString());
				itemDescription = itemDescription.Replace("[itemType]", LanguageManager.Instance.GetText("BATTLECOINS"));
				break;
			case ItemType.REMOVE_ADS:
				// Ad removal uses its own template, with a [timeAmount] marker filled from
				// item.amount.
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_ADDS_TEXT");
				itemDescription = itemDescription.Replace("[timeAmount]", item.amount.ToString());
				break;
			case ItemType.UNITSTYLE:
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_TEXT");
				itemDescription = itemDescription.Replace("[amount]", LanguageManager.Instance.GetText("THIS"));
				itemDescription = itemDescription.Replace("[itemType]", LanguageManager.Instance.GetText("UNIT_STYLE_LC"));
				break;
			case ItemType.BATTLEFIELD:
				itemDescription = LanguageManager.Instance.GetText("PURCHASE_SUCCESSFULL_TEXT");
				itemDescription = itemDescription.Replace("[amount]", LanguageManager.Instance.GetText("THIS"));
				itemDescription = itemDescription.Replace("[itemType]", LanguageManager.Instance.GetText("BATTLEFIELD"));
				break;

			default:
				Debug.LogError("PurchaseSuccesMenu; no description found for itemType: " + item.itemType);
				break;
		}

		// For unhandled types this shows an empty string.
		itemDescriptionText.ShowText(itemDescription);
	}
}
