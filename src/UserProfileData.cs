// Contains personal data

public class UserProfileData:ProfileData
{
	/// <summary>
	/// Marks the local user as online and as a mutual friend after the base class has read the
	/// JSON.
	/// </summary>
	public UserProfileData(JSONObject playerInfo) : base(playerInfo)
	{
		isOnline	 		= true;
		isMutualFriend 		= true;
	}

	/// <summary>
	/// Recomputes avatarImageId from the new id and facebookId; ProfileUpdated passes it on to
	/// OnAvatarUpdated.
	/// </summary>
	public void UpdateAvatarId(int avatarId)
	{
		this.avatarId = avatarId;
		avatarImageId = ProfileData.GetAvatarImageId(avatarId, facebookId);
	}

	public void UpdateBoardStyleId(int boardStyleId)
	{
		this.boardStyleId = boardStyleId;
	}

	public void UpdateUnitStyleId(int unitStyleId)
	{
		this.unitStyleId = unitStyleId;
	}
}
