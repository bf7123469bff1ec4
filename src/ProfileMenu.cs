/*
 * Fills the profile stats panel from a ProfileData and keeps that data for subclasses through the
 * ProfileData property.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProfileMenu : MenuBase {

	ProfileData _profileData;

	public Text friendName;
	public Text ratingValue;
	public Text winsValue;
	public Text lossesValue;
	public Text tiesValue;
	public Text ratioValue;
	public Text totalValue;
	public PercentageBar percentageBar;
	public AvatarScript avatar;
	public Image flag;
	public starLeagues starLeagues;

	protected virtual void SetProfileData(ProfileData profileData) {
		// Stored first, because the league percentage below reads it back through the ProfileData
		// property.
		_profileData = profileData;
		friendName.text = profileData.displayName;

		ratingValue.text = profileData.rating.ToString();
		winsValue.text = profileData.wins.ToString();
		lossesValue.text = profileData.losses.ToString();
		tiesValue.text = profileData.ties.ToString();
		// The ratio is printed with a percent sign; for example 55 becomes "55%".
		ratioValue.text = profileData.winLossRation.ToString() + "%";
		totalValue.text = profileData.totalMatches.ToString();
		percentageBar.Percentage = Singleton<Leagues>.Instance.GetLeaguePercentage(ProfileData.rating);

		UpdateAvatar(profileData.avatarImageId);

		flag.sprite = Singleton<FlagLibrary>.Instance.GetSprite(profileData.countryId);
		// The star league display is given the raw rating, the same value the percentage bar is
		// derived from.
		this.starLeagues.league = profileData.rating;
	}

	protected virtual void UpdateAvatar(string avatarImageId) {
		avatar.SetImage(avatarImageId);
	}

	protected ProfileData ProfileData {
		get {
			return _profileData;
		}
	}
}
