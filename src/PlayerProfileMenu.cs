/*
 * Shows another player's profile with either an add-friend or an unfriend button, chosen by
 * whether that player is already a friend.
 */
using UnityEngine;
using UnityEngine.UI;


public class PlayerProfileMenu : ProfileMenu {

	public delegate void FriendDelegate(string username);

	public FriendDelegate OnRemoveFriend;
	public FriendDelegate OnAddFriend;

	public Button AddFriendButton;
	public Button UnFriendButton;

	public void Show(ProfileData profileData){
		// A null profile leaves the menu closed and unchanged.
		if (profileData == null) {
			return;
		}

		if (MultiplayerManager.Profiles.IsFriend(profileData.playerId)) {
			AddFriendButton.gameObject.SetActive(false);
			UnFriendButton.gameObject.SetActive(true);
		} else {
			AddFriendButton.gameObject.SetActive(true);
			UnFriendButton.gameObject.SetActive(false);
		}

		SetProfileData (profileData);
		Open ();
	}

	public void AddFriendPressed() {
		if (OnAddFriend != null) {
			// The listener receives the display name, not the player id.
			OnAddFriend(ProfileData.displayName);
		}
		Close();
	}

	public void UnfriendPressed() {
		if (OnRemoveFriend != null) {
			OnRemoveFriend(ProfileData.displayName);
		}
		Close();
	}
}
