/*
 * Lists recently met players and lets one be picked and added as a friend. Show refreshes the list
 * from the profiles before the base Show. OnDataUpdate parks every pooled entry, then reuses or
 * instantiates one entry per non-null profile. The static onvalueChanged event drives the single
 * selection, which enables or disables the invite button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class RecentlyMetMenu : ScrollAbleMenuBase 
{
	[SerializeField]
	RecentlyMetMenuItem ParentObject;

	[SerializeField]
	Text noResults;

	[SerializeField] Button InviteButton;

	RecentlyMetMenuItem Selected;

	protected override void Awake()
	{
		base.Awake ();
		RecentlyMetMenuItem.onvalueChanged += OnObjectSelected;
	}

	void OnDestroy()
	{
		RecentlyMetMenuItem.onvalueChanged -= OnObjectSelected;
	}

	public override void Show ()
	{
		OnDataUpdate ();
		base.Show ();
	}

	public void OnDataUpdate ()
	{
		List<ProfileData> recentlyMet = MultiplayerManager.Profiles.RecentlyMetList;
		Debug.Log ("<color=magenta>### RecentlyMetMenu; OnDataUpdate; recentlyMet = " + recentlyMet + " #### </color>");

		// Every pooled entry is parked first, so only the entries reused below stay visible.
		foreach(RecentlyMetMenuItem item in ObjectsPool){
			item.transform.SetParent(InactiveContainer, false);
		}

		// With no entries only the empty-list message is shown.
		if (recentlyMet == null || recentlyMet.Count == 0) {
			noResults.gameObject.SetActive(true);
			return;
		} else {
			noResults.gameObject.SetActive(false);
		}

		for(int i=0; i<recentlyMet.Count; i++) {
			if(recentlyMet[i] != null){
			AddNewObject(recentlyMet[i]);
			}
		}
		// Clears any selection left over from an earlier list and disables the invite button.
		OnObjectSelected(null);
	}

	protected void AddNewObject( ProfileData d)
	{
		
		// A new entry is instantiated and added to the pool only when no parked entry is left to
		// reuse.
		if (InactiveContainer.childCount == 0) 
		{
			GameObject newGameObject = Instantiate(ItemParent) as GameObject;
			newGameObject.transform.SetParent(ActiveContainer, false);
			newGameObject.SetActive(true);
			RecentlyMetMenuItem item = newGameObject.GetComponent<RecentlyMetMenuItem>();
			item.UpdateItems(d.displayName, d.rating, d.avatarImageId, d.countryId);
			ObjectsPool.Add(item);
			return;
		}
		
		GameObject firstInactiveChild = InactiveContainer.GetChild(0).gameObject;
		firstInactiveChild.transform.SetParent(ActiveContainer, false);
		RecentlyMetMenuItem itemScript = firstInactiveChild.GetComponent<RecentlyMetMenuItem>();
		itemScript.UpdateItems(d.displayName, d.rating, d.avatarImageId, d.countryId);
	}

	public void OnInvite()
	{
		// Invites only while an entry is remembered and still marked selected.
		if (Selected && Selected.IsSelected) {
			MultiplayerManager.Profiles.AddFriend(Selected.name);
			Close();
		}
	}

	void OnObjectSelected(RecentlyMetMenuItem context)
	{
		// Ignores selection events while hidden, since the event is shared by all instances; a
		// reset (null) always runs.
		if (context && !gameObject.activeInHierarchy)
			return;
		//reset all other 
		foreach(RecentlyMetMenuItem item in ObjectsPool){
			item.IsSelected = false;
		}
		// Pressing the entry that is already selected falls through, so it is deselected and the
		// invite button is disabled.
		if (context && context != Selected) 
		{
			context.IsSelected = true;
			SetIniviteButtonState(true);
			Selected = context;
			return;
		} 

		SetIniviteButtonState(false);
		Selected = null;
	}

	void SetIniviteButtonState(bool state)
	{
		if (state) {
			InviteButton.interactable = true;
		} else {
			InviteButton.interactable = false;
		}
	}

}
