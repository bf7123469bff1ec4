/*
 * Holds a player's profile and builds it from each source the client receives: another profile, a
 * JSON object, a Smartfox User, an ISFSObject payload or a Buddy. Each constructor rebuilds the
 * allowed board-id list and fills only what its source carries, so the other fields keep their
 * initial values. The sources differ in how they treat missing keys: JSON and Buddy fall back to
 * defaults for most fields, while User and ISFSObject read most keys directly. avatarImageId is
 * always derived from the avatar id and the Facebook id.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

/// <summary>
/// Named integer codes for authentication types. Nothing in this file reads them.
/// </summary>
public class AuthTypeId
{
	public const int GAME_CENTER = 9;
	public const int STRATEGO = 1;
	public const int FACEBOOK = 2;
	public const int GOOGLE_GAME_SERVICES = 3;
}

public class ProfileData
{
	public string userToken = string.Empty;
	public string displayName = string.Empty;
	public int playerId;
	public string facebookId = string.Empty;
	public int rating;
	public int wins;
	public int losses;
	public int ties;
	public int totalMatches;
	public float winLossRation;
	public bool isOnline; 
	public bool isMutualFriend;
	public int countryId;
	public int avatarId;
	/// <summary>
	/// Style ids used when a source does not supply one, or supplies one that is not allowed.
	/// </summary>
	public int unitStyleId = 228;
	public int boardStyleId = 62;
	public string avatarImageId = string.Empty;
	/// <summary>
	/// -1 stands for no known last-online time.
	/// </summary>
	public int unixLastOnlineDate = -1;
	/// <summary>
	/// Board ids that are accepted; any other id leaves boardStyleId at its current value.
	/// </summary>
	private List<int> allowedBoardStyleIds;

	/// <summary>
	/// Copies every public field. The allowed list is rebuilt rather than shared with the source
	/// profile.
	/// </summary>
	public ProfileData(ProfileData profileData)
	{
		allowedBoardStyleIds = new List<int>()
		{
			62,
			72,
			75,
			63
		};
		userToken = profileData.userToken;
		displayName = profileData.displayName;
		playerId = profileData.playerId;
		facebookId = profileData.facebookId;
		rating = profileData.rating;
		wins = profileData.wins;
		losses = profileData.losses;
		ties = profileData.ties;
		winLossRation = profileData.winLossRation;
		totalMatches = profileData.totalMatches;
		isOnline = profileData.isOnline;
		isMutualFriend = profileData.isMutualFriend;
		countryId = profileData.countryId;
		avatarId = profileData.avatarId;
		unixLastOnlineDate = profileData.unixLastOnlineDate;
		avatarImageId = profileData.avatarImageId;
		unitStyleId = profileData.unitStyleId;
		boardStyleId = profileData.boardStyleId;
	}

	/// <summary>
	/// Optional keys fall back through HasField. CountryId, AvatarUserItemId, UnitImageSetId and
	/// BoardId are read without a check, so the JSON is expected to carry them.
	/// </summary>
	public ProfileData(JSONObject playerInfo)
	{
		allowedBoardStyleIds = new List<int>
		{
			62,
			72,
			75,
			63
		};
		userToken = playerInfo.HasField ("UserToken") ? playerInfo ["UserToken"].str : string.Empty;
		displayName = playerInfo.HasField ("DisplayName") ? playerInfo ["DisplayName"].str : string.Empty;
		// JSON numbers are read as float and truncated by the cast, so 12.9 becomes 12.
		playerId = playerInfo.HasField ("PlayerId") ? (int)playerInfo ["PlayerId"].n : 0;
		rating = playerInfo.HasField ("Rating") ? (int)playerInfo ["Rating"].n : 0;
		wins = playerInfo.HasField ("Wins") ? (int)playerInfo ["Wins"].n : 0;
		losses = playerInfo.HasField ("Losses") ? (int)playerInfo ["Losses"].n : 0;
		ties = playerInfo.HasField ("Ties") ? (int)playerInfo ["Ties"].n : 0;
		winLossRation = playerInfo.HasField ("WinLossRatio") ? playerInfo ["WinLossRatio"].n : 0;
		totalMatches = playerInfo.HasField ("TotalMatches") ? (int)playerInfo ["TotalMatches"].n : 0;
		countryId = (int)playerInfo ["CountryId"].n;
		avatarId = (int)playerInfo ["AvatarUserItemId"].n;
		// The unit style is kept only when the user owns that item; otherwise ItemHandler's
		// default is used.
		unitStyleId = GetUnitStyleId((int)playerInfo["UnitImageSetId"].n);
		int bsid = (int)playerInfo ["BoardId"].n;
		// For example, BoardId 72 is kept, while 99 leaves the default of 62.
		boardStyleId = allowedBoardStyleIds.Contains(bsid) ? bsid : boardStyleId;
		unixLastOnlineDate = playerInfo.HasField ("UnixLastOnlineDate") ? (int)playerInfo ["UnixLastOnlineDate"].n : -1;
		facebookId = playerInfo.HasField ("FacebookId") ? playerInfo ["FacebookId"].str : string.Empty;
		avatarImageId = GetAvatarImageId (avatarId, facebookId);
	}

	public ProfileData()
	{
		allowedBoardStyleIds = new List<int>()
		{
			62,
			72,
			75,
			63
		};
	}

	/// <summary>
	/// Only Wins, Losses, Ties and TotalMatches are null-checked; the other variables are assumed
	/// to exist. Token and style ids are not set here.
	/// </summary>
	public ProfileData(User sfsUser)
	{
		allowedBoardStyleIds = new List<int>()
		{
			62,
			72,
			75,
			63
		};
		displayName = sfsUser.Name;
		playerId = sfsUser.GetVariable ("PlayerId").GetIntValue ();
		facebookId = sfsUser.GetVariable ("FacebookId").GetStringValue ();
		rating = sfsUser.GetVariable ("Rating").GetIntValue ();
		wins = sfsUser.GetVariable ("Wins") != null ? sfsUser.GetVariable ("Wins").GetIntValue () : 0;
		losses = sfsUser.GetVariable ("Losses") != null ? sfsUser.GetVariable ("Losses").GetIntValue () : 0;
		ties = sfsUser.GetVariable ("Ties") != null ? sfsUser.GetVariable ("Ties").GetIntValue () : 0;
		winLossRation = (float)sfsUser.GetVariable ("WinLossRatio").GetDoubleValue ();
		totalMatches = sfsUser.GetVariable ("TotalMatches") != null ? sfsUser.GetVariable ("TotalMatches").GetIntValue () : 0;
		countryId = sfsUser.GetVariable ("CountryId").GetIntValue ();
		avatarId = sfsUser.GetVariable ("AvatarUserItemId").GetIntValue();
		avatarImageId = GetAvatarImageId (avatarId, facebookId);
	}

	/// <summary>
	/// Reads every key directly. The style ids keep their defaults and isOnline stays false.
	/// </summary>
	public ProfileData(ISFSObject sfsObject)
	{
		allowedBoardStyleIds = new List<int>()
		{
			62,
			72,
			75,
			63
		};
		displayName = sfsObject.GetUtfString ("DisplayName");
		playerId = sfsObject.GetInt ("PlayerId");
		facebookId = sfsObject.GetUtfString ("FacebookId");
		rating = sfsObject.GetInt ("Rating");
		wins = sfsObject.GetInt ("Wins");
		losses = sfsObject.GetInt ("Losses");
		ties = sfsObject.GetInt ("Ties");
		winLossRation = sfsObject.GetInt ("WinLossRatio");
		totalMatches = sfsObject.GetInt ("TotalMatches");
		countryId = sfsObject.GetInt ("CountryId");
		avatarId = sfsObject.GetInt ("AvatarUserItemId");
		avatarImageId = GetAvatarImageId (avatarId, facebookId);
	}

	/// <summary>
	/// Buddy variable names carry a "$" prefix, and every lookup is null-checked with a fallback.
	/// </summary>
	public ProfileData(Buddy buddy)
	{
		allowedBoardStyleIds = new List<int>()
		{
			62,
			72,
			75,
			63
		};
		displayName = buddy.Name;
		playerId = buddy.GetVariable ("$PlayerId") != null ? buddy.GetVariable ("$PlayerId").GetIntValue () : 0;
		facebookId = buddy.GetVariable ("$FacebookId") != null ? buddy.GetVariable ("$FacebookId").GetStringValue () : string.Empty;
		rating = buddy.GetVariable ("$Rating") != null ? buddy.GetVariable ("$Rating").GetIntValue () : 0;
		wins = buddy.GetVariable ("$Wins") != null ? buddy.GetVariable ("$Wins").GetIntValue () : 0;
		losses = buddy.GetVariable ("$Losses") != null ? buddy.GetVariable ("$Losses").GetIntValue () : 0;
		ties = buddy.GetVariable ("$Ties") != null ? buddy.GetVariable ("$Ties").GetIntValue () : 0;
		winLossRation = buddy.GetVariable ("$WinLossRatio") != null ? (float)buddy.GetVariable ("$WinLossRatio").GetDoubleValue () : 0;
		totalMatches = buddy.GetVariable ("$TotalMatches") != null ? buddy.GetVariable ("$TotalMatches").GetIntValue () : 0;
		countryId = buddy.GetVariable ("$CountryId") != null ? buddy.GetVariable ("$CountryId").GetIntValue () : 0;
		avatarId = buddy.GetVariable ("$AvatarUserItemId") != null ? buddy.GetVariable ("$AvatarUserItemId").GetIntValue () : 0;
		// Missing buddy variables, or a board id not allowed, keep the field defaults.
		unitStyleId = buddy.GetVariable ("$UnitImageSetId") != null ? buddy.GetVariable ("$UnitImageSetId").GetIntValue () : unitStyleId;
		boardStyleId = buddy.GetVariable ("$BoardId") != null && allowedBoardStyleIds.Contains(buddy.GetVariable ("$BoardId").GetIntValue ()) ? buddy.GetVariable ("$BoardId").GetIntValue () : boardStyleId;
		isOnline = buddy.IsOnline;
		avatarImageId =  GetAvatarImageId (avatarId, facebookId);
	}

	/// <summary>
	/// For example, avatarId 238 with facebookId "123" gives "123", while 238 with an empty id
	/// gives "238" and 5 gives "5".
	/// </summary>
	public static string GetAvatarImageId(int avatarId, string facebookId)
	{
		return (avatarId == 238 && facebookId != string.Empty) ? facebookId : avatarId.ToString();
	}

	/// <summary>
	/// Returns itemId only when the user owns it; any other id maps to ItemHandler's default unit
	/// style.
	/// </summary>
	private int GetUnitStyleId(int itemId)
	{
		if (Singleton<ItemHandler>.Instance.UserHasItem (itemId)) {
			return itemId;
		}
		Item item = Singleton<ItemHandler>.Instance.GetItem (itemId);
		return Singleton<ItemHandler>.Instance.GetDefaultUnitStyle ();
	}
}
