/*
 * Challenge picker for the player named in ChallengedUsername, which callers set before Show. Each
 * button sends that player a standard or a quick challenge through the multiplayer challenge
 * service.
 */
using UnityEngine;

public class ChallengeMenu : MenuBase
{
	//PUBLIC MEMBERS
	public string ChallengedUsername;


	
	//UNITY FUNCTIONS--------------------------
	void Start () 
	{

	}

	void Update () 
	{
	
	}

	//PUBLIC FUNCTIONS------------------------
	public void Show()
	{
		Open();
	}

	public void BattleClicked()
	{
		Debug.Log("ChallengeMenu; BattleClicked; ChallengedUsername = "+ChallengedUsername);
		MultiplayerManager.Challenge.SendChallenge(ChallengedUsername, (int)ChallengeType.STANDARD, 1);
	}


	public void QuickBattleClicked()
	{
		Debug.Log("ChallengeMenu; QuickBattleClicked; ChallengedUsername = "+ChallengedUsername);
		MultiplayerManager.Challenge.SendChallenge(ChallengedUsername, (int)ChallengeType.QUICK, 1);
	}
}
