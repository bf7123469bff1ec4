/*
 * Builds the top-level shop of categories when the open transition completes, not when Show is
 * called, so the rows are rebuilt on every opening. Categories from ItemHandler are put into a
 * fixed order, and each becomes a row with a localized, upper-cased caption. The remove-ads
 * category is hidden under the FreeFull business model. When the player already holds a remove-ads
 * item, that row shows its remaining days instead of a button. Pressing any row closes the menu
 * before the item is handed on.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class MainShopMenu : BaseShopMenu {
	private bool _initialized;
	public MainShopMenu() : base() {
	}

	private void OnEnable() {
	}

	public void Show() {
		this.Open();
	}

	protected override void OpenCompleted() {
		base.OpenCompleted();
		this.HideAllItems();
		this._initialized = true;
		List<CategoryItem> list = Singleton<ItemHandler>.Instance.CategoryItems;
		list = this.SortCatagoryItems(list);
		for(int i = 0; i < list.Count; i++) {
			if(list[i].itemId == 11) {
				if(GameModel.Instance.BusinessModel == BusinessModelType.FreeFull) {
					continue;
				}
				RemoveAdsItem removeAdsItem = Singleton<ItemHandler>.Instance.PlayerHasRemoveAdsItem();
				if(removeAdsItem != null) {
					// TimeSpan.Days truncates to whole days, so adding one counts a partly used
					// day. An expiry 2 days and 5 hours away gives 2 + 1 = 3.
					int num = (removeAdsItem.expireDate - System.DateTime.UtcNow).Days + 1;
					string text = LanguageManager.Instance.GetText("REMOVE_ADS_VALID_FOR_DAYS");
					text = text.Replace("[x]", num.ToString());
					// A non-empty bottom text makes ShopMenuItem.Init show that text in place of
					// any button. Passing clickable as false disables the row's overlay button.
					this.CreateShopMenuItem((Item)list[i], Convert.ToString(list[i].itemId), string.Empty, this.GetDescription(list[i]), string.Empty, text, false, true);
				}
				else {
					this.CreateShopMenuItem((Item)list[i], Convert.ToString(list[i].itemId), string.Empty, this.GetDescription(list[i]), string.Empty, string.Empty, true, true);
				}
			}
			else {
				this.CreateShopMenuItem((Item)list[i], Convert.ToString(list[i].itemId), string.Empty, this.GetDescription(list[i]), string.Empty, string.Empty, true, true);
			}
		}
		this.SetScrollSize(list.Count);
		ApiManager.AnalyticsAPI.Track("Flow:ShopMenu:Show");
	}

	/// <summary>
	/// Returns only the categories whose ids are in the order list, in the sequence 6, 1, 5, 2, 9,
	/// 11. Ids missing from that list are dropped, and a category id that occurs twice in the
	/// source is added twice.
	/// </summary>
	private List<CategoryItem> SortCatagoryItems(List<CategoryItem> oriList) {
		List<int> list = new List<int>() {
			6,
			1,
			5,
			2,
			9,
			11
		};
		List<CategoryItem> list2 = new List<CategoryItem>();
		for(int i = 0; i < list.Count; i++) {
			int num = list[i];
			for(int j = 0; j < oriList.Count; j++) {
				CategoryItem categoryItem = oriList[j];
				if(num == categoryItem.itemId) {
					list2.Add(categoryItem);
				}
			}
		}
		return list2;
	}

	private string GetDescription(CategoryItem categoryItem) {
		int itemId = categoryItem.itemId;
		string result = string.Empty;
		// An id with no case here leaves the caption as an empty string, which stays empty after
		// ToUpper.
		switch (itemId) {
		case 1:
			result = LanguageManager.Instance.GetText("AVATARS");
			break;
		case 2:
			result = LanguageManager.Instance.GetText("BATTLEGROUNDS");
			break;
		case 5:
			result = LanguageManager.Instance.GetText("SETUP_SLOTS");
			break;
		case 6:
			result = LanguageManager.Instance.GetText("BATTLECOINS");
			break;
		case 9:
			result = LanguageManager.Instance.GetText("UNIT_STYLES");
			break;
		case 11:
			result = LanguageManager.Instance.GetText("REMOVE_ADS");
			break;
        }
        result = result.ToUpper();
		return result;
	}

	protected override void ShopItemPressed(Item item) {
		// Closing comes before the OnItemPressed call, so a handler that opens another menu runs
		// after this one has started closing.
		this.Close();
		if(this.OnItemPressed != null) {
			this.OnItemPressed(item);
		}
	}
}
