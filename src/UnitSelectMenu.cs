/*
 * Lets the player pick a unit style from a scrolling list. Free or owned styles appear as tickable
 * tiles, and unowned paid styles appear as shop rows. Show records the menu to return to, builds
 * the rows, takes the profile's current style as both the starting and the selected id, and ticks
 * the matching tile. After the first build, rows are reused by position. Leaving through Apply or
 * Back writes the style to the profile only when the selection differs from the starting one.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class UnitSelectMenu : BaseShopMenu {
	public UnitSelectMenu.SelectMenuBackDelegate OnSelectMenuBack;
	public UnitSelectMenu.UnitMenuCloseDelegate OnUnitMenuClose;
	public UnitSelectMenu.EmptyDelegate UnitStyleUpdated;
	/// <summary>
	/// _startUnitId is the profile style captured in Show. The exit handlers compare it with
	/// _selectedUnitId to decide whether to save.
	/// </summary>
	private int _startUnitId;
	private int _selectedUnitId;
	private bool _initialized;
	/// <summary>
	/// _count is the number of rows filled in the current build. It is also the child index from
	/// which the next reused row is taken.
	/// </summary>
	private int _count;
	private string _previousMenu;

	public UnitSelectMenu() : base() {
	}

	private void Awake() {
		Singleton<ItemHandler>.Instance.OnItemBought += ItemBought;
	}

	/// <summary>
	/// After a unit-style purchase (type 9) while the menu is visible, the list is rebuilt so the
	/// bought style becomes a tile, and that style is selected at once. _startUnitId stays
	/// unchanged, so leaving the menu saves the new style.
	/// </summary>
	private void ItemBought(Item item) {
		if(gameObject.activeInHierarchy 
		   && item.itemType == 9) {
			Debug.Log("UnitSelectMenu ItemBought ");
			CreateMenuItems();
			_selectedUnitId = item.itemId;
			DeselectUnits();
		}
	}

	private void OnDestroy() {
		Singleton<ItemHandler>.Instance.OnItemBought -= ItemBought;
	}

	public void OnEnable() {
    }

	public void Show(string previousMenu) {
		this._previousMenu = previousMenu;
		this._count = 0;
		this.CreateMenuItems();
		this._startUnitId = this._selectedUnitId = MultiplayerManager.Profiles.UserProfileData.unitStyleId;
		this.DeselectUnits();
		this.Open();
	}

	private void CreateMenuItems() {
		List<UnitItem> list = Singleton<ItemHandler>.Instance.UnitItems;
		this._count = 0;
		for(int i = 0; i < list.Count; i++) {
			if(!list[i].invisible) {
				// Free or owned styles become selectable tiles. Paid, unowned ones become shop
				// rows with their cost as button text; the override below does not use the big
				// flag.
				if(list[i].cost <= 0 || list[i].owned) {
					this.CreateUnitMenuItem(this._count, list[i]);
					this._count++;
				}
				else if(list[i].cost > 0 && !list[i].owned) {
					this.CreateShopMenuItem((Item)list[i], Convert.ToString(list[i].itemId), string.Empty, string.Empty, Convert.ToString(list[i].cost), string.Empty, true, false);
					this._count++;
				}
			}
		}
		this._initialized = true;
		base.SetScrollSize(this._count);
	}

	/// <summary>
	/// This override takes shop rows from the same reuse pool as the tiles, so children stay in
	/// _count order whichever kind of row fills each position.
	/// </summary>
	protected override void CreateShopMenuItem(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomText = "", bool clickable = true, bool big = false) {
		UnitSelectItem unitMenuItem = this.GetUnitMenuItem();
		unitMenuItem.Init(item, itemImageId, amount, description, buttonText, bottomText, clickable);
	}

	private void CreateUnitMenuItem(int count, UnitItem unitItem) {
		UnitSelectItem unitMenuItem = this.GetUnitMenuItem();
		unitMenuItem.Init(unitItem);
	}

	private UnitSelectItem GetUnitMenuItem() {
		UnitSelectItem unitSelectItem = null;
		if(this._initialized) {
			// A child is reused only after a first build, and only the one at index _count. Past
			// the last existing child, a new row is loaded from "Menus/UnitSelectItem", parented
			// without keeping its world position, and wired to UnitPressed. That wiring happens
			// once per row, so reused rows keep a single subscription.
			Transform child = (this.scrollContent.childCount <= this._count) ? null : this.scrollContent.GetChild(this._count);
			if(child != null) {
				unitSelectItem = child.GetComponent<UnitSelectItem>();
			}
		}
		if(unitSelectItem == null) {
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Menus/UnitSelectItem"));
			unitSelectItem = gameObject.GetComponent<UnitSelectItem>();
			unitSelectItem.transform.SetParent(this.scrollContent, false);
			unitSelectItem.OnPressed += new ShopMenuItem.PressedDelegate(this.UnitPressed);
		}
		return unitSelectItem;
	}

	/// <summary>
	/// Visits every child, including rows left over from a longer earlier build, and ticks the one
	/// whose UnitId equals _selectedUnitId. When no row matches, every row is unticked.
	/// </summary>
	private void DeselectUnits() {
		for(int i = 0; i < this.scrollContent.childCount; i++) {
			UnitSelectItem component = this.scrollContent.GetChild(i).GetComponent<UnitSelectItem>();
			if(component.UnitId != this._selectedUnitId) {
				this.scrollContent.GetChild(i).GetComponent<UnitSelectItem>().Select(false);
			}
			else {
				this.scrollContent.GetChild(i).GetComponent<UnitSelectItem>().Select(true);
			}
		}
	}

	private void UnitPressed(Item item) {
		Debug.Log("UnitSelectMenu; UnitPressed; item.itemId = " + item.itemId);
		// A paid, unowned item is passed to OnItemPressed and leaves the selection unchanged. Any
		// other item becomes the selection and the ticks are refreshed.
		if(item.cost > 0 && !item.owned) {
			if(this.OnItemPressed != null) {
				this.OnItemPressed(item);
			}
		}
		else {
			this._selectedUnitId = item.itemId;
			this.DeselectUnits();
		}
	}

	public void ApplyPressed() {
		// Close raises OnUnitMenuClose first. The profile is updated and UnitStyleUpdated is
		// raised only when the style actually changed.
		this.Close();
		if(this._selectedUnitId != this._startUnitId) {
			MultiplayerManager.Profiles.UpdateProfileUnitStyle(this._selectedUnitId);
			if(this.UnitStyleUpdated != null) {
				this.UnitStyleUpdated();
			}
		}
	}
	
	public void SelectMenuBackPressed() {
		this.Close();
		// Saves the same way ApplyPressed does, then reports the menu name stored by Show to
		// OnSelectMenuBack.
		if(this._selectedUnitId != this._startUnitId) {
			MultiplayerManager.Profiles.UpdateProfileUnitStyle(this._selectedUnitId);
			if(this.UnitStyleUpdated != null) {
				this.UnitStyleUpdated();
			}
		}
		if(this.OnSelectMenuBack != null) {
			this.OnSelectMenuBack(this._previousMenu);
		}
    }

	public override void Close() {
		// Every close, including those from Apply and Back, announces "UnitSelectMenu" before the
		// base close runs.
		if(this.OnUnitMenuClose != null) {
			this.OnUnitMenuClose("UnitSelectMenu");
		}
		base.Close();
	}

	public delegate void EmptyDelegate();

	public delegate void SelectMenuBackDelegate(string previousMenu);

	public delegate void UnitMenuCloseDelegate(string menuName);
}
