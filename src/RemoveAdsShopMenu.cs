/*
 * Shows the remove-ads offers. The rows are built only on the first Show and reused afterwards, so
 * later changes to ItemHandler's list are not picked up. Each row's description is the localized
 * text with "[x]" replaced by the item's amount. Pressing a row closes the menu before passing the
 * item on.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class RemoveAdsShopMenu : BaseShopMenu {
	private bool _initialized;
	public RemoveAdsShopMenu() : base() {
	}

	private void Awake() {
	}

	private void OnEnable() {
	}

	public void Show() {
		if(!this._initialized) {
			int i = 0;
			List<RemoveAdsItem> removeAdsItems = Singleton<ItemHandler>.Instance.RemoveAdsItems;
			for(int j = 0; j < removeAdsItems.Count; j++) {
				Debug.Log("SetupSlotShopMenu " + removeAdsItems[j].itemId + " cost= " + removeAdsItems[j].cost);
				string text = LanguageManager.Instance.GetText("REMOVE_ADS_FOR_DAYS");
				text = text.Replace("[x]", removeAdsItems[j].amount.ToString());
				// The image id is the running index i, not the item id, so the first offer uses
				// image "0", the second "1", and so on.
				this.CreateShopMenuItem(removeAdsItems[j], i.ToString(), string.Empty, text, Convert.ToString(removeAdsItems[j].cost));
				i++;
			}
			this.SetScrollSize(removeAdsItems.Count);
			this._initialized = true;
		}
		ApiManager.AnalyticsAPI.Track("Flow:RemoveAdsShopMenu:Show");
		this.Open();
	}

	protected override void ShopItemPressed(Item item) {
		this.Close();
		if(this.OnItemPressed != null) {
			this.OnItemPressed(item);
		}
	}
}
