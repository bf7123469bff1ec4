/*
 * Shows the buddy list with online players first and forwards the menu's buttons to delegates.
 * Show turns on the loading state, sets the view location and opens the menu. Once opening
 * completes, ProcessList fetches the list, orders it and fills the view from a pool of
 * FriendListItem objects, reusing parked items before instantiating new ones. Buddy list updates
 * rebuild the view only while the menu is active and enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuddyListMenu : ScrollAbleMenuBase
{
    public delegate void VoidDelegate();

    public VoidDelegate OnEmailPressed;
    public VoidDelegate OnFacebookPressed;
    public VoidDelegate OnRecentlyMetPressed;
    public VoidDelegate OnSearchPressed;

    [SerializeField]
    private Transform FriendListMoveContainer;

    protected override void Awake()
    {
        base.Awake();
        MultiplayerManager.Profiles.OnBuddyListUpdate += OnBuddyListUpdate;
        // OnButtonPressed is static, so this single subscription receives presses from every
        // friend item; it is removed in OnDestroy.
        FriendListItem.OnButtonPressed += OnBuddyItemPressed;
    }

    void OnDestroy()
    {
        MultiplayerManager.Profiles.OnBuddyListUpdate -= OnBuddyListUpdate;
        FriendListItem.OnButtonPressed -= OnBuddyItemPressed;
    }

    public void OnEnable()
    {
        fakeScrollBar.SetPosition(1.0f);
    }

    public override void Show()
    {
        SetLoading(true);

        SetViewLocation(1.0f);

        Open();
    }

    protected override void OpenCompleted()
    {
        base.OpenCompleted();
        ProcessList();
    }

    void ProcessList()
    {
        List<ProfileData> BuddyList = MultiplayerManager.Profiles.GetBuddyList();

        // A null list leaves the loading state on and the view unchanged; an empty list clears it.
        if (BuddyList == null)
            return;

        SetLoading(false);

        List<ProfileData> onlineList = new List<ProfileData>();
        List<ProfileData> offlineList = new List<ProfileData>();

        foreach (ProfileData profile in BuddyList)
        {
            if (profile.isOnline)
            {
                onlineList.Add(profile);
            }
            else
            {
                offlineList.Add(profile);
            }
        }

        // Online and offline groups each keep their original order, e.g. [A off, B on, C off, D
        // on] becomes [B, D, A, C].
        BuddyList = new List<ProfileData>(onlineList);
        BuddyList.AddRange(offlineList);

        // Every pooled item is parked in InactiveContainer first, so AddNewObject can take them
        // back one at a time.
        foreach (FriendListItem item in ObjectsPool)
        {
            item.transform.SetParent(InactiveContainer);
        }
        
        foreach (ProfileData profile in BuddyList)
        {
            AddNewObject(profile);
        }

    }

  

    void OnBuddyListUpdate(List<ProfileData> buddies)
    {
        // Updates are ignored while hidden; the next Show reloads the list through OpenCompleted.
        if (!isActiveAndEnabled) return;
        ProcessList();
    }

    public void OnBuddyItemPressed(int PlayerId)
    {
        if (OnObjectPressed != null)
        {
            OnObjectPressed(PlayerId);
        }
    }

    public void AddNewObject(ProfileData p)
    {
        // New items go under FriendListMoveContainer and join the pool, while reused items move
        // into ActiveContainer.
        if (InactiveContainer.childCount == 0)
        {
            GameObject obj = Instantiate(ItemParent);
            obj.SetActive(true);
            obj.transform.SetParent(FriendListMoveContainer,false);
            FriendListItem item = obj.GetComponent<FriendListItem>();
            item.Update_Name(p.displayName);
            item.Update_Rating(p.rating);
            item.Update_State(p.isOnline);
            item.Update_Id(p.playerId);
            item.Update_Avatar(p.avatarImageId);
            item.Update_Country(p.countryId);
            ObjectsPool.Add(item);
        }
        else
        {
            // Reparenting child 0 takes it out of InactiveContainer, so the next call finds the
            // next parked item at index 0.
            FriendListItem item = InactiveContainer.GetChild(0).gameObject.GetComponent<FriendListItem>();
            item.UpdateItems(p.isOnline, p.displayName, p.playerId, p.rating, p.avatarImageId, p.countryId, false);
            item.transform.SetParent(ActiveContainer, false);
        }
    }

    public void EmailPressed()
    {
        if (OnEmailPressed != null)
        {
            OnEmailPressed();
        }
    }

    public void FacebookPressed()
    {
        Debug.Log("FacebookPressed; OnFacebookPressed = " + OnFacebookPressed);

        if (OnFacebookPressed != null)
        {
            OnFacebookPressed();
        }
    }

    public void SearchPressed()
    {
        if(OnSearchPressed != null)
        {
            Debug.Log("search Clicked");
            OnSearchPressed();
        }
    }


    public void OnRecentlyMet()
    {
        if (OnRecentlyMetPressed != null)
        {
            OnRecentlyMetPressed();
        }
    }
}
