/*
 * Lists the unit styles that are still for sale. The list is rebuilt on Show, and again when an
 * item of type 9 is bought while the menu is active in the hierarchy. Paid, unowned, visible
 * styles become rows. When none qualify, the no-items text is shown, and the scroll size always
 * follows the number of rows created. Pressing a row forwards the item to OnItemPressed without
 * closing the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UnitShopMenu : BaseShopMenu
{

	private bool _initialized = false;

	public Text NoItemsForSaleTxt;

	private void Awake(){
		// The subscription lasts for the object's lifetime and is removed in OnDestroy, so the
		// singleton drops its reference to this menu.
		Singleton<ItemHandler>.Instance.OnItemBought += ItemBought;
	}

	private void OnDestroy(){
		Singleton<ItemHandler>.Instance.OnItemBought -= ItemBought;
	}

	private	void ItemBought(Item item){
		if(gameObject.activeInHierarchy && item.itemType == 9){
			SetContent();
		}
	}
	
	public void Show(){
		SetContent();
		ApiManager.AnalyticsAPI.Track("Flow:UnitShopMenu:Show");
		Open();
	}

	void SetContent(){
		HideAllItems();
		List<UnitItem> unitItems = Singleton<ItemHandler>.Instance.UnitItems;
		int objectCount = 0;
		Debug.Log("UnitShopMenu; SetContent; unitItems.Count = " + unitItems.Count);
		for(int i = 0; i < unitItems.Count; i++){
			Debug.Log("UnitShopMenu; SetContent; unitItems[i].cost = " + unitItems[i].cost);
			Debug.Log("UnitShopMenu; SetContent; unitItems[i].owned = " + unitItems[i].owned);
			Debug.Log("UnitShopMenu; SetContent; unitItems[i].invisible = " + unitItems[i].invisible);
			// Free, owned and invisible styles are excluded; only styles the player can still buy
			// increase objectCount.
			if(unitItems[i].cost > 0 && !unitItems[i].owned && !unitItems[i].invisible){
				CreateShopMenuItem(unitItems[i], unitItems[i].itemId.ToString(), string.Empty, string.Empty, unitItems[i].cost.ToString(), string.Empty, true, true);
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
