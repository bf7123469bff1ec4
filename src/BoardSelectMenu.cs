/*
 * Builds a scrolling list of board styles from the item handler's background items, lets the
 * player pick one, and sends the pick to the profile when the menu is left. Show stores the
 * profile's board style as both the start and the selected id, fills the list, highlights the
 * match and opens the menu. After the first fill, tiles are reused by position among
 * scrollContent's children. Pressing an owned or free board only changes the local selection,
 * while priced unowned ones go to OnItemPressed. After a changed style is sent, BoardStyleUpdated
 * tells listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardSelectMenu : BaseShopMenu
{
    public delegate void SelectMenuBackDelegate(string previousMenu);
    public delegate void BoardMenuCloseDelegate(string menuName);
    public delegate void EmptyDelegate();

    public SelectMenuBackDelegate OnSelectMenuBack;
    public BoardMenuCloseDelegate OnBoardMenuClose;

    public EmptyDelegate BoardStyleUpdated;

    private int _startBoardId;
    private int _selectedBoardId;

    private bool _initialized = false;
    private int _count;
    private string _previousMenu;

    void Awake()
    {
        Singleton<ItemHandler>.Instance.OnItemBought += ItemBought;
    }

    void ItemBought(Item item)
    {
        // Only purchases of item type 2 made while the menu is visible rebuild the list and select
        // the new board.
        if (!gameObject.activeInHierarchy || item.itemType != 2)
            return;
        Debug.Log("BoardSelectMenu ItemBought ");
        CreateMenuItems();
        _selectedBoardId = item.itemId;
        DeselectBoard();
    }

    void OnDestroy()
    {
        Singleton<ItemHandler>.Instance.OnItemBought -= ItemBought;
    }

    public void OnEnable()
    {
    }

    public void Show(string previousMenu)
    {
        _previousMenu = previousMenu;
        _count = 0;
        CreateMenuItems();
        // Start and selected ids begin equal, so leaving without a pick sends nothing and fires no
        // BoardStyleUpdated.
        _startBoardId = _selectedBoardId = MultiplayerManager.Profiles.UserProfileData.boardStyleId;
        DeselectBoard();
        Open();
    }

    void CreateMenuItems()
    {
        List<BackgroundItem> Items = Singleton<ItemHandler>.Instance.BackgroundItems;
        // _count is the reuse index read by GetBoardMenuItem, so it restarts at 0 for each
        // rebuild.
        _count = 0;
        for (int i = 0; i < Items.Count; ++i)
        {
            if (Items[i].invisible)
            {
                continue;
            }
            if (Items[i].cost <= 0 || Items[i].owned)
            {
                CreateBoardMenuItem(_count, Items[i]);
                _count++;
            }
            else if (Items[i].cost > 0 && !Items[i].owned)
            {
                // Shop entries pass the item id, as text, as their image id.
                CreateShopMenuItem(Items[i], Items[i].itemId.ToString(), string.Empty, string.Empty, Items[i].cost.ToString(), string.Empty, true, false);
                _count++;
            }
        }

        _initialized = true;
        SetScrollSize(_count);
    }

    protected override void CreateShopMenuItem(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomText = "", bool clickable = true, bool big = false)
    {
        UnitSelectItem boardMenuItem = GetBoardMenuItem();
        boardMenuItem.Init(item, itemImageId, amount, description, buttonText, bottomText, clickable);
    }

    void CreateBoardMenuItem(int count, BackgroundItem boardItem)
    {
        UnitSelectItem boardMenuItem = GetBoardMenuItem();
        boardMenuItem.Init(boardItem);
    }

    UnitSelectItem GetBoardMenuItem()
    {
        UnitSelectItem boardMenuItem = null;

        if (_initialized)
        {
            // Reuses child _count when it exists; e.g. with 3 children, indexes 0 to 2 are reused
            // and index 3 gets a newly instantiated tile.
            Transform t = (scrollContent.childCount <= _count) ? null : scrollContent.GetChild(_count);

            if (t != null)
            {
                boardMenuItem = t.GetComponent<UnitSelectItem>();
            }
        }

        if (boardMenuItem == null)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Menus/UnitSelectItem"));
            boardMenuItem = go.GetComponent<UnitSelectItem>();
            boardMenuItem.transform.SetParent(scrollContent, false);
            // Subscribed only on creation, so reused tiles keep one handler.
            boardMenuItem.OnPressed += BoardPressed;
        }

        return boardMenuItem;
    }

    void DeselectBoard()
    {
        for (int i = 0; i < scrollContent.childCount; ++i)
        {
            UnitSelectItem item = scrollContent.GetChild(i).GetComponent<UnitSelectItem>();
            // Tiles are matched by UnitId against the selected board id.
            if (item.UnitId != _selectedBoardId)
            {
                scrollContent.GetChild(i).GetComponent<UnitSelectItem>().Select(false);
            }
            else
            {
                scrollContent.GetChild(i).GetComponent<UnitSelectItem>().Select(true);
            }
        }
    }

    void BoardPressed(Item item)
    {
        // Priced, unowned boards go to the purchase path instead of becoming the selection.
        if (item.cost > 0 && !item.owned)
        {
            if (OnItemPressed != null)
            {
                OnItemPressed(item);
            }
        }
        else
        {
            _selectedBoardId = item.itemId;
            DeselectBoard();
        }
    }

    public void ApplyPressed()
    {
        Close();
        if (_selectedBoardId != _startBoardId)
        {
            MultiplayerManager.Profiles.UpdateProfileBoardStyle(_selectedBoardId);
            // BoardStyleUpdated fires only when the style changed, after the profile update call.
            if (BoardStyleUpdated != null)
            {
                BoardStyleUpdated();
            }
        }
    }

    public void SelectMenuBackPressed()
    {
        Close();
        if (_selectedBoardId != _startBoardId)
        {
            MultiplayerManager.Profiles.UpdateProfileBoardStyle(_selectedBoardId);
            if (BoardStyleUpdated != null)
            {
                BoardStyleUpdated();
            }
        }

        if (OnSelectMenuBack != null)
        {
            OnSelectMenuBack(_previousMenu);
        }
    }

    public override void Close()
    {
        if (OnBoardMenuClose != null)
        {
            // Listeners receive the fixed name "BoardSelectMenu".
            OnBoardMenuClose("BoardSelectMenu");
        }

        base.Close();
    }
}
