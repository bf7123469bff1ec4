/*
 * Builds a scrolling list of avatar choices from the item handler's avatar items, lets the player
 * pick one, and sends the pick to the profile when the menu is left. Show stores the profile's
 * current avatar as both the start and the selected id, fills the list, highlights the match and
 * opens the menu. After the first fill, tiles are reused by position among scrollContent's
 * children, and new ones are instantiated only when the list grows. Pressing a free or owned
 * avatar only changes the local selection, while pressing an unowned priced one goes to
 * OnItemPressed. A purchase event rebuilds the list and selects the bought item.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarMenu : BaseShopMenu
{
    public delegate void SelectMenuBackDelegate(string previousMenu);
    public delegate void AvatarMenuCloseDelegate(string menuName);

    public SelectMenuBackDelegate OnSelectMenuBack;
    public AvatarMenuCloseDelegate OnAvatarMenuClose;

    private int _startAvatarId;
    private int _selectedAvatarId;

    private bool _initialized = false;
    private int _count;
    private string _previousMenu;

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the handler stays attached while the
        // menu is hidden; ItemBought checks activeInHierarchy itself.
        Singleton<ItemHandler>.Instance.OnItemBought += ItemBought;
    }

    void ItemBought(Item item)
    {
        // Only purchases of item type 1 made while the menu is visible trigger a rebuild, and the
        // bought item becomes the highlighted selection.
        if (!gameObject.activeInHierarchy || item.itemType != 1)
            return;
        Debug.Log("AvatarMenu ItemBought ");
        CreateMenuItems();
        _selectedAvatarId = item.itemId;
        DeselectAvatars();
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
        // Start and selected ids begin equal, so leaving without pressing an avatar sends no
        // profile update.
        _startAvatarId = _selectedAvatarId = MultiplayerManager.Profiles.UserProfileData.avatarId;
        DeselectAvatars();
        Open();
    }

    void CreateMenuItems()
    {
        List<AvatarItem> Items = Singleton<ItemHandler>.Instance.AvatarItems;
        // _count is also the index GetAvatarMenuItem reads to reuse a child, so it restarts at 0
        // before every rebuild.
        _count = 0;
        for (int i = 0; i < Items.Count; ++i)
        {
            if (Items[i].invisible)
            {
                continue;
            }
            if (Items[i].cost <= 0 || Items[i].owned)
            {
                // Item 238 is listed only when the profile's facebookId is non-empty, and its
                // image id is replaced by that id; otherwise it is skipped and takes no slot.
                if (Items[i].itemId == 238)
                {                    
                    if(MultiplayerManager.Profiles.UserProfileData.facebookId != string.Empty)
                    {
                        Items[i].avatarImageId = MultiplayerManager.Profiles.UserProfileData.facebookId;
                        CreateAvatarMenuItem(_count, Items[i]);
                        _count++;
                    }                    
                }
                else
                {
                    CreateAvatarMenuItem(_count, Items[i]);
                    _count++;
                }                
            }
            else if (Items[i].cost > 0 && !Items[i].owned)
            {
                CreateShopMenuItem(Items[i], Items[i].avatarImageId, string.Empty, string.Empty, Items[i].cost.ToString(), string.Empty, true, false);
                _count++;
            }
        }

        _initialized = true;
        SetScrollSize(_count);
    }

    protected override void CreateShopMenuItem(Item item, string itemImageId, string amount = "", string description = "", string buttonText = "", string bottomText = "", bool clickable = true, bool big = false)
    {
        AvatarMenuItem2 avatarMenuItem = GetAvatarMenuItem();
        avatarMenuItem.Init(item, itemImageId, amount, description, buttonText, bottomText, clickable);
    }

    void CreateAvatarMenuItem(int count, AvatarItem avatarItem)
    {
        AvatarMenuItem2 avatarMenuItem = GetAvatarMenuItem();
        avatarMenuItem.Init(avatarItem);
    }

    AvatarMenuItem2 GetAvatarMenuItem()
    {
        AvatarMenuItem2 avatarMenuItem = null;

        if (_initialized)
        {
            // Reuses the child at index _count when one exists; e.g. with 5 children and _count 5
            // the lookup gives null, so a sixth tile is instantiated and appended.
            Transform t = (scrollContent.childCount <= _count) ? null : scrollContent.GetChild(_count);

            if (t != null)
            {
                avatarMenuItem = t.GetComponent<AvatarMenuItem2>();
            }
        }

        if (avatarMenuItem == null)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Menus/AvatarMenuItem2"));
            avatarMenuItem = go.GetComponent<AvatarMenuItem2>();
            avatarMenuItem.transform.SetParent(scrollContent, false);
            // The press handler is attached only when a tile is created, so reused tiles keep
            // their single subscription.
            avatarMenuItem.OnPressed += AvatarPressed;
        }

        return avatarMenuItem;
    }

    void DeselectAvatars()
    {
        for (int i = 0; i < scrollContent.childCount; ++i)
        {
            AvatarMenuItem2 item = scrollContent.GetChild(i).GetComponent<AvatarMenuItem2>();
            // Every child is visited, so tiles whose AvatarId differs from the selection are
            // always cleared and matching ones are set.
            if (item.AvatarId != _selectedAvatarId)
            {
                scrollContent.GetChild(i).GetComponent<AvatarMenuItem2>().Select(false);
            }
            else
            {
                scrollContent.GetChild(i).GetComponent<AvatarMenuItem2>().Select(true);
            }
        }
    }

    void AvatarPressed(Item item)
    {
        // Priced, unowned items are not selectable here; the press is forwarded through the
        // inherited OnItemPressed so a purchase can start.
        if (item.cost > 0 && !item.owned)
        {
            if (OnItemPressed != null)
            {
                OnItemPressed(item);
            }
        }
        else
        {
            _selectedAvatarId = item.itemId;
            DeselectAvatars();
        }
    }

    public void ApplyPressed()
    {
        Close();
        if (_selectedAvatarId != _startAvatarId)
        {
            MultiplayerManager.Profiles.UpdateProfileAvatar(_selectedAvatarId);
        }
    }

    public void SelectMenuBackPressed()
    {
        // Close runs first, so OnAvatarMenuClose fires before OnSelectMenuBack receives the stored
        // previous menu name.
        Close();
        if (_selectedAvatarId != _startAvatarId)
        {
            MultiplayerManager.Profiles.UpdateProfileAvatar(_selectedAvatarId);
        }

        if (OnSelectMenuBack != null)
        {
            OnSelectMenuBack(_previousMenu);
        }
    }

    public override void Close()
    {
        if (OnAvatarMenuClose != null)
        {
            // Listeners receive the fixed name "AvatarMenu".
            OnAvatarMenuClose("AvatarMenu");
        }

        base.Close();
    }
}
