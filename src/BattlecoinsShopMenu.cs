/*
 * Lists the coin packs with prices from the purchase API and starts a purchase when one is
 * pressed. UpdateItems rebuilds the list on Show, and again when the purchase API reports a
 * successful init while the menu content is shown. ShopItemPressed maps the pressed item back to
 * its pack by itemId, calls BuyProduct, then raises OnItemPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BattlecoinsShopMenu : BaseShopMenu
{
	private bool _initialized;

	protected override void Awake ()
	{
		base.Awake ();

		ApiManager.PurchaseAPI.OnInitCompleted += ApiManager_OnInitCompleted;
	}

	void OnDestroy() {
		ApiManager.PurchaseAPI.OnInitCompleted -= ApiManager_OnInitCompleted;
	}

	void ApiManager_OnInitCompleted (bool success)
	{
		if (success && content.activeInHierarchy) {
			UpdateItems();
		}
	}

	void OnEnable(){
	}

	public void Show() {
		UpdateItems();

		Open ();
	}

	private void UpdateItems() {
		HideAllItems();
		//BATTLECOINS
		System.Collections.Generic.List<BattleCoinsItem> items = ItemHandler.Instance.BattleCoinsItems;
		int itemId = 0;
		
		for(int i=0; i<items.Count; i++){
			
			string cost = ApiManager.PurchaseAPI.GetProductPrice(items[i].productId);
			
			// The running index, not the pack's itemId, is passed as the image id, so the first
			// pack shows image "0".
			CreateShopMenuItem(
				items[i],
				itemId.ToString(),
				items[i].amount.ToString(),
				string.Empty,
				cost,
				string.Empty
				);
			itemId ++;
		}
		SetScrollSize(items.Count);
		ApiManager.AnalyticsAPI.Track("Flow:BattlecoinsShopMenu:Show", 1);	
	}
	
	protected override void ShopItemPressed(Item item) {
		
		BattleCoinsItem battleCoinsItem = GetBattleCoinsItem(item.itemId);
		Debug.Log("BattlecoinsShopMenu; ShopItemPressed; battleCoinsItem.productId = " + battleCoinsItem.productId);
		
		ApiManager.PurchaseAPI.BuyProduct(battleCoinsItem.productId);
		
		if (OnItemPressed != null) {
			OnItemPressed (item);
		}
	}


	BattleCoinsItem GetBattleCoinsItem(int _itemId){
		
		System.Collections.Generic.List<BattleCoinsItem> items = ItemHandler.Instance.BattleCoinsItems;
		for(int i=0; i<items.Count; i++){
			if (items[i].itemId == _itemId){
				return items[i];
			}
		}
		
		// Reached after a linear search by itemId finds no match; it logs an error and returns
		// null.
		Debug.LogError("BattlecoinsShopMenu; GetBattleCoinsItem; couldn't find battleCoinsItem with itemId = " + _itemId);
		return null;
	}


}
