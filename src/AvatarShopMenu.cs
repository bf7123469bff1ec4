/*
 * Lists avatar items that can still be bought and refreshes that list after a purchase. Show and
 * the ItemBought handler both go through SetContent, which parks the current entries, builds one
 * entry per eligible avatar and sizes the scroll area; presses are passed on through
 * OnItemPressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarShopMenu : BaseShopMenu
{
	private bool _initialized;

	public Text NoItemsForSaleTxt;

	void Awake() {
		ItemHandler.Instance.OnItemBought += ItemBought;
	}

	void OnDestroy() {
		ItemHandler.Instance.OnItemBought -= ItemBought;
	}

	private void ItemBought(Item item) {
		// Skips the refresh while the menu is hidden, since Show rebuilds the list anyway.
		if ( !gameObject.activeInHierarchy ) {
			return;
		}

		if ( item.itemType != 1 ) {
			return;
		}

		SetContent();
	}

	void OnEnable(){
	}

	public void Show (){
		SetContent();
		
		ApiManager.AnalyticsAPI.Track("Flow:AvatarShopMenu:Show", 1);
		
		Open ();
	}


	private void SetContent() {
		HideAllItems();
		
		System.Collections.Generic.List<AvatarItem> items = ItemHandler.Instance.AvatarItems;
		int itemId = 0;

		for(int i=0; i<items.Count; i++){
			// Only avatars with a positive cost that are neither owned nor invisible are listed;
			// itemId counts them and drives the empty-list text and the scroll size.
			if ( items[i].cost > 0 && items[i].owned == false && items[i].invisible == false ) {
				CreateShopMenuItem(
					items[i],
					items[i].avatarImageId,
					string.Empty,
					string.Empty,
					items[i].cost.ToString(),
					string.Empty
					);
				
				itemId ++;
			}
		}

		if ( itemId == 0 ) {
			NoItemsForSaleTxt.gameObject.SetActive(true);
		}
		else {
			NoItemsForSaleTxt.gameObject.SetActive(false);
		}

		SetScrollSize(itemId);
	}
	
	protected override void ShopItemPressed(Item item) {
		if (OnItemPressed != null) {
			OnItemPressed (item);
		}
	}
}
