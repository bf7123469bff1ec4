/*
 * Player search with a pooled result list and a single selection used to send a friend invite.
 * Finishing an edit with at least three characters requests display names. OnDisplayNamesReceived
 * fills the pooled entries by index, adds entries only when the pool is too short, and shows just
 * the updated ones. Typing in or clearing the field drops the selection and parks every entry
 * until new results arrive. Subscriptions made in Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;


public class SearchMenu : ScrollAbleMenuBase {

	SearchMenuItem Selected;

	[SerializeField]
	InputFieldActiveFix inputfieldFix;

	[SerializeField]
	GameObject	FailedToGet;

	[SerializeField]
	GameObject	MiniumCharacters;

	[SerializeField]
	GameObject	ClearButton;

	[SerializeField]
	GameObject	searchIcon;
	
	[SerializeField]
	Button	InviteButton;

	[SerializeField]
	Sprite actitveInvite, inactiveInvite;

	// Use this for initialization
	void Start () {
		// Starting state: no error, the minimum-length hint shown, no clear button, the template
		// and the parking container hidden, and invite disabled.
		FailedToGet.SetActive(false);
		MiniumCharacters.SetActive(true);
		ClearButton.SetActive(false);
		ItemParent.SetActive(false);
		InactiveContainer.gameObject.SetActive(false);
		SetLoading(false);
		InviteButton.interactable = false;

		SearchMenuItem.onvalueChanged += OnObjectSelected;
		MultiplayerManager.Profiles.OnDisplayNamesReceived += OnDisplayNamesReceived;
		inputfieldFix.onEditEnd += inputfieldFix_onEditEnd;
		inputfieldFix.onValueChanged += inputfieldFix_onValueChanged;
		inputfieldFix.onClearField += inputfieldFix_onClearField;
	}

	void inputfieldFix_onClearField ()
	{
		ClearButton.SetActive(false);
		searchIcon.SetActive(true);
		OnObjectSelected(null);
		foreach(ScrollableMenuItemBase item in ObjectsPool){
			item.transform.SetParent(InactiveContainer, false);
		}
	}

	void inputfieldFix_onValueChanged ()
	{
		ClearButton.SetActive(true);
		searchIcon.SetActive(false);
		OnObjectSelected(null);
		foreach(ScrollableMenuItemBase item in ObjectsPool){
			item.transform.SetParent(InactiveContainer, false);
		}
	}

	public void OnDestroy()
	{
		SearchMenuItem.onvalueChanged -= OnObjectSelected;
		MultiplayerManager.Profiles.OnDisplayNamesReceived -= OnDisplayNamesReceived;
		inputfieldFix.onValueChanged -= inputfieldFix_onValueChanged;
		inputfieldFix.onEditEnd -= inputfieldFix_onEditEnd;
		inputfieldFix.onClearField -= inputfieldFix_onClearField;
	}

	void OnDisplayNamesReceived(List<string> displayNames){
		SetLoading(false);

		// A null or empty reply shows both the failure and the minimum-length messages and parks
		// every entry.
		if (displayNames != null && displayNames.Count != 0) {
			Debug.Log (displayNames.Count);

			if (ObjectsPool == null) {
				ObjectsPool = new List<ScrollableMenuItemBase>();
			}

			// Marks every entry as stale so the final pass can tell which ones this reply reused.
			foreach(ScrollableMenuItemBase item in ObjectsPool){
				item.gotUpdated = false;
			}

			int max = displayNames.Count;
			for(int i =0; i < max; i++) {
				//Max results is 200
				if (i >= 200)
				{
					break;
				}

				// Entry i is reused when the pool has one at that index; for example with 5 pooled
				// entries and 8 names, names 0 to 4 update entries and names 5 to 7 add new ones.
				if (ObjectsPool.Count - 1 < i ) {
					AddNewObject(displayNames[i]);
					continue;
				}

				UpdateObject(displayNames[i], i);
			}
			
			// New entries are not parented when created; this pass moves them and the reused ones
			// into the active container and parks the stale ones.
			foreach(ScrollableMenuItemBase item in ObjectsPool){
				if (item.gotUpdated) {
					item.transform.SetParent(ActiveContainer, false);
				}else{
					item.transform.SetParent(InactiveContainer, false);
				}
			}
			FailedToGet.SetActive(false);
			MiniumCharacters.SetActive(false);
		SetViewLocation(1);
		} else {
			FailedToGet.SetActive(true);
			MiniumCharacters.SetActive(true);
			foreach(ScrollableMenuItemBase item in ObjectsPool){
				item.transform.SetParent(InactiveContainer);
			}
		}
	}

	void UpdateObject(string Name, int id)
	{
		ObjectsPool[id].gotUpdated = true;
		ObjectsPool[id].Update_Name(Name);
		((SearchMenuItem)ObjectsPool[id]).IsSelected = false;
	}
	
	void AddNewObject(string Name)
	{
		GameObject newGameObject = Instantiate(ItemParent) as GameObject;
		newGameObject.SetActive(true);
		SearchMenuItem item = newGameObject.GetComponent<SearchMenuItem>();
		item.Update_Name(Name);
		item.gotUpdated = true;
		item.IsSelected = false;
		ObjectsPool.Add(item);
	}

	void inputfieldFix_onEditEnd () {
		// Shorter text sends no request and leaves the current messages in place.
		if (inputfieldFix.text.Length >= 3) {
			SetLoading(true);
			ClearButton.SetActive(true);
			MiniumCharacters.SetActive(false);
			MultiplayerManager.Profiles.GetDisplayNames(inputfieldFix.text);
		}

	}
	
	void OnObjectSelected(SearchMenuItem context){
		// Pressing the selected entry again keeps it selected, since the context is applied
		// without comparing it to the current selection.
		Selected = context;
		foreach(SearchMenuItem item in ObjectsPool)
		{
			item.IsSelected = false;
		}

		Debug.Log("OnObjectSelected context= " + context);
		if (context != null) 
		{
			context.IsSelected = true;
			Debug.Log("OnObjectSelected aan ");
			InviteButton.interactable = true;
		} 
		else
		{
			Debug.Log("OnObjectSelected uit ");
			InviteButton.interactable = false;
		}
	}

	public void OnInvite()
	{
		Debug.Log ("OnInvite " + Selected);
		if (Selected && Selected.IsSelected) {
			MultiplayerManager.Profiles.AddFriend(Selected.name);
			Close();
		}
	}


}
