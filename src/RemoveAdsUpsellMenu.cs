/*
 * Upsell menu that lists the remove-ads offers. The entries are built on the first Show only,
 * later calls just open the menu, and presses are passed on through OnItemPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RemoveAdsUpsellMenu : BaseShopMenu
{
	private bool _initialized;

	/// <summary>
	/// Empty override that does not call base.Awake, so the base Awake logic does not run for this
	/// menu.
	/// </summary>
	protected override void Awake ()
	{
	}

	void OnEnable(){
	}

	public override void Show ()
	{ 
		if(!_initialized){
			int itemId = 0;
			
			System.Collections.Generic.List<RemoveAdsItem> items = ItemHandler.Instance.RemoveAdsItems;
			for(int i=0; i<items.Count; i++){
				Debug.Log ("SetupSlotShopMenu " + items[i].itemId + " cost= " + items[i].cost);
				// For example an amount of 7 puts "7" where "[x]" appears in the localized text.
				string bottomText = LanguageManager.Instance.GetText("REMOVE_ADS_FOR_DAYS").Replace ("[x]", items[i].amount.ToString ());

				CreateShopMenuItem(items[i], itemId.ToString(), string.Empty, bottomText, items[i].cost.ToString(), string.Empty);
				itemId ++;
			}
			SetScrollSize (items.Count);
			
			_initialized = true;
		}

		Open ();
	}

	public override void ClosePressed ()
	{
		base.ClosePressed ();
	}

	protected override void ShopItemPressed (Item item)
	{
		if (OnItemPressed != null) {
			OnItemPressed (item);
		}
	}

	void ResizeMenu(int _menuItems){
		Debug.Log("RemoveAdsUpsellMenu; ResizeMenu; _menuItems = " + _menuItems);
		RectTransform menuRect = menu.GetComponent<RectTransform>();
		// Fewer than four items give offsets of -68 at the top and 290 at the bottom, otherwise
		// -69 and 69; the scroll bar is disabled in both cases.
		if(_menuItems < 4){
			menuRect.offsetMax = new Vector2(menuRect.offsetMax.x, -68);
			menuRect.offsetMin = new Vector2(menuRect.offsetMin.x, 290);
			Debug.Log("RemoveAdsUpsellMenu; ResizeMenu; menuRect.offsetMax = " + menuRect.offsetMax);

			fakeScrollBar.enabled = false;
		}else{
			menuRect.offsetMax = new Vector2(menuRect.offsetMax.x, -69);
			menuRect.offsetMin = new Vector2(menuRect.offsetMin.x, 69);
			fakeScrollBar.enabled = false;
		}
	}


}
