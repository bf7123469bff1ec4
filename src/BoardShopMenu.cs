/*
 * Lists the board backgrounds the player can still buy and keeps that list current while the menu
 * is on screen. Show rebuilds the rows through SetContent before opening. A purchase of item type
 * 2 reported by ItemHandler triggers the same rebuild, but only while this object is active in the
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BoardShopMenu : BaseShopMenu
{
	private bool _initialized = false;

	public Text NoItemsForSaleTxt;

	private void Awake(){
		// Subscribing here and unsubscribing in OnDestroy are paired, so the ItemHandler singleton
		// does not keep calling back into a destroyed menu.
		Singleton<ItemHandler>.Instance.OnItemBought += ItemBought;
	}

	private void OnDestroy(){
		Singleton<ItemHandler>.Instance.OnItemBought -= ItemBought;
	}

	private	void ItemBought(Item item){
		if(gameObject.activeInHierarchy && item.itemType == 2){
			SetContent();
		}
	}
	
	public void Show(){
		SetContent();
		ApiManager.AnalyticsAPI.Track("Flow:BoardShopMenu:Show");
		Open();
	}

	void SetContent(){
		HideAllItems();
		List<BackgroundItem> backgroundItems = Singleton<ItemHandler>.Instance.BackgroundItems;
		int objectCount = 0;
		for(int i = 0; i < backgroundItems.Count; i++){
			// Free, owned and invisible backgrounds are skipped. The resulting count decides both
			// whether the no-items text shows and how large the scroll area is.
			if(backgroundItems[i].cost > 0 && !backgroundItems[i].owned && !backgroundItems[i].invisible){
				CreateShopMenuItem(backgroundItems[i], backgroundItems[i].itemId.ToString(), string.Empty, string.Empty, backgroundItems[i].cost.ToString(), string.Empty, true, true);
				objectCount++;
			}
		}
		if(objectCount == 0){
			NoItemsForSaleTxt.gameObject.SetActive(true);
		}else{
			NoItemsForSaleTxt.gameObject.SetActive(false);
		}
		SetScrollSize(objectCount);
	}
	
	protected override void ShopItemPressed(Item item){
		if(OnItemPressed != null){
			OnItemPressed(item);
		}
	}
}
