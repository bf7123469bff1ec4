/*
 * Leaderboard whose pages are either built locally or loaded from the league service. Page 5 comes
 * from the buddy list plus the user, sorted by rating; any other page number is requested from the
 * league service. Opening the board selects page 5. OpenLeaderboardList sets a loading flag, then
 * reuses a cached page or requests one; OnPageLoaded clears the flag, caches the page and draws
 * the rows. Row items are pooled in InactiveContainer and moved into ActiveContainer while in use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class LeaderBoard : ScrollAbleMenuBase
{
    //PRIVATE MEMBERS
    private List<LeaderBoardItem> ObjectsList;
    /// <summary>
    /// Loaded rows keyed by page number. A page is stored on its first non-empty load and read from
    /// here afterwards instead of being reloaded.
    /// </summary>
    private Dictionary<int, List<ProfileData>> leaderboardPages;

	[SerializeField] private CanvasGroup[] RankButtons;

    //UNITY FUNCTIONS--------------------------

    void Start()
    {
        MultiplayerManager.Leagues.OnPageLoaded += OnPageLoaded;
        LeaderBoardItem.OnButtonPressed += OnBuddyItemPressed;

		ObjectsList = new List<LeaderBoardItem>();
		leaderboardPages = new Dictionary<int, List<ProfileData>>();

		InactiveContainer.gameObject.SetActive(false);
		ItemParent.SetActive(false);
    }




    void OnDestroy()
    {
        MultiplayerManager.Leagues.OnPageLoaded -= OnPageLoaded;
        LeaderBoardItem.OnButtonPressed -= OnBuddyItemPressed;
    }


    //PUBLIC FUNCTIONS------------------------

	public void Show(){

        Open();
	}

	protected override void OpenCompleted () 
	{
		base.OpenCompleted ();
		SetViewLocation(1f);
        OpenLeaderboardList(5);


	}

    private void OnPageLoaded(List<ProfileData> users)
    {

        SetLoading(false);
        if (users == null)
            return;

		// Empty results are not cached, so an empty page is requested again next time.
		if (!leaderboardPages.ContainsKey(currentBoard) && users.Count > 0){
			leaderboardPages.Add(currentBoard, users);	
		}

        // Previous rows go back to the pool with their flags reset before the new rows are built.
        foreach(LeaderBoardItem e in ObjectsList){
            e.gotUpdated = false;
            e.isMe = false;
            e.transform.SetParent(InactiveContainer, false);
        }
        ObjectsList.Clear();

		int id = -1;
		for (int i = 0; i < users.Count; i++) {

            // Ranks are 1-based list positions. ObjectsList index i matches users[i], which the
            // isMe marking relies on.
            AddNewObject(users[i],i+1);

			if (users[i].playerId == MultiplayerManager.Profiles.UserProfileData.playerId){
				id = i;
                ObjectsList[i].isMe = true;
            }

		}

		// A user who is missing from the page is appended with rank -1, but only on the page of
		// their own league or on page 5. The appended item sits at index users.Count.
		if (id == -1) {
            if(MultiplayerManager.Leagues.GetLeagueId(MultiplayerManager.Profiles.UserProfileData.rating) == currentBoard || currentBoard == 5){
    			AddNewObject (MultiplayerManager.Profiles.UserProfileData,-1, true);
                ObjectsList[users.Count].isMe = true;
    			id = users.Count+1;
            }
		}

        StartCoroutine(DelayedListUpdate(users.Count));
	}

    IEnumerator DelayedListUpdate(int count)
    {
        yield return new WaitForEndOfFrame();

        // Runs at the end of the frame, after the new rows are parented. A list of more than 9
        // rows sets the scrollbar to 0, and a shorter list sets it to 1.
        if (count > 9)
        {
            fakeScrollBar.SetPosition(0f);
        }
        else
        {
            fakeScrollBar.SetPosition(1);
        }

        if (ActiveContainer.GetComponent<CustomGrid>())
        {
            ActiveContainer.GetComponent<CustomGrid>().ForceUpdate();
        }
    }


    private List<ProfileData> SortFriends()
    {
        List<ProfileData> fri = MultiplayerManager.Profiles.GetBuddyList();

        if (fri == null)
            return new List<ProfileData>();

        fri.Add(MultiplayerManager.Profiles.UserProfileData);

        // Reversing the ascending order puts the highest rating first: ratings 900, 1500 and 1200
        // become 1500, 1200 and 900.
        List<ProfileData> friends = fri.OrderBy(o => o.rating).ToList();
        friends.Reverse();
        return friends;
    }




    // Callbacks
    public void OnBuddyItemPressed(int PlayerId)
    {
        if (OnObjectPressed != null)
            OnObjectPressed(PlayerId);
    }

    protected void AddNewObject(ProfileData p, int rank, bool isMe = false)
    {
        LeaderBoardItem item;

        // Reuses the first pooled item, or clones the inactive ItemParent template when the pool
        // is empty.
        if (InactiveContainer.childCount == 0)
        {
            GameObject go = Instantiate(ItemParent);
            go.SetActive(true);
            go.transform.localScale = Vector3.one;
            item = go.GetComponent<LeaderBoardItem>();
        }
        else {
            item = InactiveContainer.GetChild(0).gameObject.GetComponent<LeaderBoardItem>();
        }
		item.UpdateItems(p.displayName, p.rating,p.countryId,rank,p.avatarImageId);
		item.Update_Id(p.playerId);
        item.transform.SetParent(ActiveContainer, false);
		item.transform.SetAsLastSibling ();
        item.gameObject.SetActive(true);
		item.isMe = isMe;
        ObjectsList.Add(item);
    }

	private int currentBoard = 0;
    public void OpenLeaderboardList(int Page)
    {
        // Clicks made while a page is loading are dropped; OnPageLoaded clears the flag.
        if (loading)
            return;

        SetLoading(true);

		currentBoard = Page;

        if(leaderboardPages == null)
            leaderboardPages = new Dictionary<int, List<ProfileData>>();

        for (int i = 0; i <  RankButtons.Length; i++)
        {
            // Buttons are indexed from 0, so page N shows RankButtons[N-1] at full alpha and dims
            // the rest to half.
            if(i == Page-1){
                RankButtons[i].alpha = 1;
            }else{
                RankButtons[i].alpha = 0.5f;
            }
        }

        if (!leaderboardPages.ContainsKey(Page)){
            if (Page == 5){
                OnPageLoaded(SortFriends());
            }else{
                MultiplayerManager.Leagues.LoadPage(Page, 0, 100);
            }
        }else { 
            OnPageLoaded(leaderboardPages[Page]);
        }

    }
}
