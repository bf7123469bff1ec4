/*
 * Shared base for the shop menus. Entries are pooled between scrollContent and the inactive
 * container, reused or created as needed, and their presses are routed to the overridable
 * ShopItemPressed. Subclasses call HideAllItems, then CreateShopMenuItem for each entry, then
 * SetScrollSize with the entry count.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseShopMenu : ScrollAbleMenuBase
{
	[SerializeField]
	protected Transform scrollContent;

	public int minItemsForScollbar;
	
	public delegate void ItemPressedDelegate(Item item);
	public ItemPressedDelegate OnItemPressed;
	
	public delegate void ClosePressedDelegate(string menuName);
	public ClosePressedDelegate OnClosePressed;
	
	public delegate void BackPressedDelegate();
	public BackPressedDelegate OnBackPressed;

	public override void ClosePressed ()
	{
		Close ();
		if (OnClosePressed != null) {
			OnClosePressed (name); // name = menu name		
		}
	}

	public void BackPressed ()
	{
		Close ();
		if (OnBackPressed != null) {
			OnBackPressed ();
		}
	}

	protected void SetScrollSize(int itemCount)
	{
		RectTransform content = scrollContent.GetComponent<RectTransform>();
		
		if(itemCount <= minItemsForScollbar){
			// set size of content panel to the needed view
			int needToScrollHeight = (Mathf.CeilToInt(itemCount / 3.0f)) * 336;
			content.sizeDelta = new Vector2(content.sizeDelta.x, needToScrollHeight);
		}else{
			// set size of content panel to the needed view
			int needToScrollHeight = (Mathf.CeilToInt(itemCount / 3.0f)) * 336;
			content.sizeDelta = new Vector2(content.sizeDelta.x, needToScrollHeight);
		}
		fakeScrollBar.MinItmemsNeedToEnableScrollBar = minItemsForScollbar;
		SetViewLocation(1);
	}

	protected void HideAllItems()
	{
		int childCount = scrollContent.childCount;

		// Walks backwards because each child that is reparented leaves scrollContent and shifts
		// the indices of the children after it.
		for(int i=childCount-1; i>=0; i--){
			scrollContent.GetChild(i).SetParent(InactiveContainer, false);
		}
	}
	
	protected  virtual void CreateShopMenuItem(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomText = "", bool clickable = true, bool big = false)
	{
		ShopMenuItem shopMenuItem = null;

		// Reuses the first parked entry when there is one; the big flag only picks the prefab when
		// a new entry has to be instantiated.
		if (InactiveContainer != null && InactiveContainer.childCount > 0) {
			Transform child = InactiveContainer.GetChild(0);
			shopMenuItem = child.GetComponent<ShopMenuItem>();
			
		} else {
			GameObject prefab;
			if (big){
				prefab = (GameObject) Instantiate(Resources.Load("Menus/ShopMenus/BigShopMenuItem"));
			}
			else{
				prefab = (GameObject) Instantiate(Resources.Load("Menus/ShopMenus/ShopMenuItem"));
			}
			shopMenuItem = prefab.GetComponent<ShopMenuItem>();
			
		}

		shopMenuItem.gameObject.SetActive(true);

		shopMenuItem.transform.SetParent(scrollContent, false);
		shopMenuItem.Init(item, itemImageId, amount, description, buttonText, bottomText, clickable);
		// Removing before adding keeps exactly one ShopItemPressed subscription on an entry that
		// is reused across refreshes.
		shopMenuItem.OnPressed -= ShopItemPressed;
		shopMenuItem.OnPressed += ShopItemPressed;
	}

	protected virtual void ShopItemPressed(Item item) {
		Debug.Log("ShopItemPressed; id = " + item.itemId);

	}
}
