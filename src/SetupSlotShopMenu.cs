/*
 * Lists the purchasable setup slots. The rows are created only on the first Show; later calls just
 * track analytics and open the menu. Unlike the remove-ads menu, pressing a row forwards the item
 * without closing this menu.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class SetupSlotShopMenu : BaseShopMenu {
	private bool _initialized;
	public SetupSlotShopMenu() : base() {
	}

	private void Awake() {
	}

	private void OnEnable() {
	}

	public void Show() {
		if(!this._initialized) {
			int i = 0;
			List<BoardSetupSlotItem> slotItems = Singleton<ItemHandler>.Instance.SlotItems;
			for(int j = 0; j < slotItems.Count; j++) {
				Debug.Log("SetupSlotShopMenu " + slotItems[j].itemId + " cost= " + slotItems[j].cost);
				// The image comes from the running index, and the amount column shows the slot
				// item's amount.
				this.CreateShopMenuItem(slotItems[j], i.ToString(), slotItems[j].amount.ToString(), string.Empty, Convert.ToString(slotItems[j].cost));
				i++;
			}
			this.SetScrollSize(i);
			this._initialized = true;
		}
		ApiManager.AnalyticsAPI.Track("Flow:SetupSlotShopMenu:Show");
		this.Open();
	}

	protected override void ShopItemPressed(Item item) {
		if(this.OnItemPressed != null) {
			this.OnItemPressed(item);
		}
	}
}
