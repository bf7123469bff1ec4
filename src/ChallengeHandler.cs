/*
 * Handles friend challenges in both directions over Smartfox. Incoming invitations are routed by
 * their "type" parameter: resume invitations are accepted at once, while challenge invitations are
 * answered straight away if we have a challenge of our own pending, or otherwise queued and shown
 * one at a time. Each shown invitation gets a timer for whatever answer time it still has left. An
 * outgoing challenge starts a 30-second wait on _timer, and the server's result or the wait's
 * expiry goes through ChallengePlayerResult, which clears the pending invitee and stops the wait.
 * Accepting empties the queue, while declining or a timeout moves on to the next queued
 * invitation.
 */
using UnityEngine;
using System.Collections;
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Invitation;

public class ChallengeHandler : Singleton<ChallengeHandler> {
	
	#region events
	
	public delegate void ChallengeReceivedDelegate(Invitation invitation);
	public ChallengeReceivedDelegate OnChallengeReceived;
	
	public delegate void InvitationTimeoutDelegate();
	public InvitationTimeoutDelegate OnInvitationTimeout;
	
	public delegate void ChallengeSendDelegate(string userName, TimerComponent timer);
	public ChallengeSendDelegate OnChallengeSend;
	
	public delegate void VoidDelegate();
	public VoidDelegate OnChallengeNotAccepted;
	public VoidDelegate OnChallengeFailed;
	
	public delegate void ChallengeAcceptedDelegate(int gameVariationId, bool isResume);
	public ChallengeAcceptedDelegate OnChallengeAccepted;
	
	#endregion
	
	#region vars
	
	/// <summary>
	/// Non-generic queue that holds ChallengeQueObject entries; they are cast back when dequeued.
	/// </summary>
	private Queue _challengeQueue = new Queue();
	private TimerComponent _timer;							//challenge timer
	/// <summary>
	/// True while one invitation is on screen with its timer running. AddChallenge only pulls from
	/// the queue while this is false, so invitations appear one at a time.
	/// </summary>
	private bool _processingInvitation;
	private int _gameVariationId;
	private TimerComponent _invitationTimer;				//timer that counts if you're on time to accept
		
	private string _inviteeName_OfSentChallengeInvitation = string.Empty; // used to prevent accepting a challenge before you have accepted your own challenge.
	
	private const string CHALLENGETYPE_CHALLENGE = "challenge";
	private const string CHALLENGETYPE_RESUME = "resumeGame";
	private const float CHALLENGE_WAIT_TIME = 30f;

	private string _opponentName;
	public string OpponentName
	{
		get { return _opponentName; }
		set { _opponentName = value; }
	}
	
	
	//CHALLENGE CATCH RESULTS AND DEFENITIONS
	public const string INVALID_USERNAME = "INVALID_USERNAME";
	public const string YOU_ARE_PLAYING = "YOU_ARE_PLAYING";
	public const string TARGET_IS_PLAYING = "TARGET_IS_PLAYING";
	public const string INVITATION_REFUSED = "INVITATION_REFUSED";
	public const string INVITATION_EXPIRED = "INVITATION_EXPIRED";
	public const string INVITATION_ACCEPTED = "INVITATION_ACCEPTED";

	#endregion
	
	/*
	 * Init
	 */
	public override void SingletonAwake () {
		// The invitation timer is a TimerComponent of its own, so answering an invitation leaves the
		// wait for our own challenge running.
		_timer = GetComponent<TimerComponent>();
		_invitationTimer = gameObject.AddComponent<TimerComponent>();
		
		MultiplayerManager.Smartfox.OnChallengeReceived += AddChallenge;
		MultiplayerManager.Smartfox.OnChallengePlayerResult += ChallengePlayerResult;
		
		MultiplayerManager.Smartfox.OnLoginCompleted += SmartfoxLoggedIn;
		
	}

	private void SmartfoxLoggedIn()
    {
		_inviteeName_OfSentChallengeInvitation = string.Empty;
    }
	
	/// <summary>
	/// Callback for _timer after CHALLENGE_WAIT_TIME with no answer. Expiry is reported through the
	/// same path as a server result, so it shows the same exception.
	/// </summary>
	public void OnTimerEnd()
	{
		_inviteeName_OfSentChallengeInvitation = string.Empty;
		ChallengePlayerResult(INVITATION_EXPIRED);
	}
	
	
	private void AddChallenge(Invitation invitation)
	{
		
		// Invitations whose type is neither value below are ignored.
		string challengeType = invitation.Params.GetUtfString("type");
		
		if (challengeType == CHALLENGETYPE_RESUME)
		{
			Debug.Log("CHALLENGETYPE_RESUME");
			// A resume skips the queue and the player's choice, and Accept also drops any
			// challenges still queued.
			Accept(invitation, true); //resuming game
		}	
		else if(challengeType == CHALLENGETYPE_CHALLENGE)
		{
			Debug.Log("CHALLENGETYPE_CHALLENGE");
			
			if(_inviteeName_OfSentChallengeInvitation != string.Empty ) //prevent accepting a friend invitation while waiting for accepting of your own quest invitation
			{
				if(_inviteeName_OfSentChallengeInvitation == invitation.Inviter.Name) //i challenged him and he challenged me. Accept instant.
				{
					Accept(invitation);
				}
				else
				{
					Decline(invitation);
				}
			}
			else
			{
				// The arrival time is stored so the remaining answer time can be computed when the
				// invitation is finally shown, which may be much later.
				ChallengeQueObject newChallengeObject = new ChallengeQueObject(invitation, Time.realtimeSinceStartup);
				_challengeQueue.Enqueue(newChallengeObject);
			
								
		        if (!_processingInvitation)			
	        	{
					GetNewInviteFromQue();
				}
			}
		}
	}
	
	private void ProcessChallenge(ChallengeQueObject challengeQueObj)
	{
		_processingInvitation = true;
		
		// Remaining answer time after waiting in the queue. For example, SecondsForAnswer 20,
		// arrival at 100 and now 112 give 20 - 12 = 8 seconds.
		float timeleft = challengeQueObj.CurrInvitation.SecondsForAnswer - (Time.realtimeSinceStartup - challengeQueObj.TimestampInvitationArived);
		
		_invitationTimer.StartTimer(timeleft, OnInvitationTimerEnd);	//start timer
		
		if (OnChallengeReceived != null)
		{
			OnChallengeReceived(challengeQueObj.CurrInvitation);
		}
		
	}

	/// <summary>
	/// Reached from the Smartfox result event and from OnTimerEnd. The username is only meaningful
	/// on acceptance.
	/// </summary>
	private void ChallengePlayerResult(string result, string username = "")
	{
		Debug.Log("ChallangeHandler; ChallengePlayerResult; result= " + result + " username= " + username);
		
		_inviteeName_OfSentChallengeInvitation = string.Empty;
		
		// Stopped for every result so the 30-second expiry cannot fire after a real answer.
		_timer.StopTimer();	
		
		switch (result)
		{
		case YOU_ARE_PLAYING:
			//this should never happen
			Debug.Log("ChallengePlayerResult " + result + ". How can this happen???");
			MultiplayerManager.Exceptions.HandleException(666, "Unable to start game, please try again");
			break;
		case TARGET_IS_PLAYING:
			MultiplayerManager.Exceptions.HandleException(4001, string.Empty);
			break;
		case INVITATION_REFUSED:
			MultiplayerManager.Exceptions.HandleException(4002, string.Empty);
			break;
		case INVITATION_EXPIRED:
			MultiplayerManager.Exceptions.HandleException(4003, string.Empty);
			break;
		case INVALID_USERNAME:
			MultiplayerManager.Exceptions.HandleException(4004, string.Empty);
			break;
		case INVITATION_ACCEPTED:
			// On acceptance the opponent is the invitee reported by the server.
			_opponentName = username;

			MultiplayerManager.Battle.ChallangeType = ChallangeTypes.FRIEND;
				
			// OnChallengeAccepted is raised only when SendChallenge stored a positive variation;
			// its default of 9 passes.
			if (_gameVariationId > 0 && OnChallengeAccepted != null)
				OnChallengeAccepted(_gameVariationId, false);
			break;
		}
	}
	
	private void OnInvitationTimerEnd()
	{
		// Listeners are told before the next queued invitation, if any, is shown.
		OnInvitationTimeout();
		
		_processingInvitation = false;
		
		GetNewInviteFromQue();
	}
	
	/// <summary>
	/// Skips queued invitations whose answer time already ran out, by calling itself again after
	/// each dropped one, until a valid one is shown or the queue is empty.
	/// </summary>
	private void GetNewInviteFromQue()
	{
		if (_challengeQueue.Count != 0 )
		{						
			// Cleared before the pick; ProcessChallenge sets it again if one is shown.
			_processingInvitation = false;
			
			ChallengeQueObject challengeQueObj = (ChallengeQueObject) _challengeQueue.Dequeue();
			Invitation invitation = challengeQueObj.CurrInvitation;
			
			if(Time.realtimeSinceStartup - challengeQueObj.TimestampInvitationArived > invitation.SecondsForAnswer )
			{
				GetNewInviteFromQue(); //get me another invitation immediately if the sender has not enough time left to accept anymore
			}
			else
			{
				ProcessChallenge(challengeQueObj);
			}
		}
	}

	
	/// <summary>
	/// send challenge to player via username (_username)
	/// </summary>
	public void SendChallenge(string username, int gameVariationId = 9, int gameId = 1)
	{
		// Kept so the accepted result can report which variation to start.
		_gameVariationId = gameVariationId;
		
		MultiplayerManager.Smartfox.ChallengePlayer(gameId, gameVariationId, username);
		_timer.StartTimer(CHALLENGE_WAIT_TIME, OnTimerEnd);
		
		_inviteeName_OfSentChallengeInvitation = username;
		// Listeners receive the running wait timer, for example to show its countdown.
		OnChallengeSend(username, _timer);
	}
	

	/// <summary>
	/// Player Accepts a friend invitation
	/// </summary>
	/// <param name="invitation"></param>
    public void Accept(Invitation invitation, bool isResume = false)
    {
		// Both timers are stopped so neither an invitation expiry nor our own challenge expiry
		// fires after accepting.
		_invitationTimer.StopTimer();
		_timer.StopTimer();

		if (isResume == false)
			MultiplayerManager.Battle.ChallangeType = ChallangeTypes.FRIEND;
		else
			MultiplayerManager.Battle.ChallangeType = ChallangeTypes.RESUME;
		
        if (OnChallengeAccepted != null)
		{
            // The variation comes from the invitation's own parameters, not from _gameVariationId.
            OnChallengeAccepted(invitation.Params.GetInt("gameVariationId"), isResume);
		}
		// A resume keeps the previously known opponent name.
		if(isResume == false)
			_opponentName = invitation.Inviter.Name;	
		
		MultiplayerManager.Smartfox.ChallengeAccept(invitation);
		
		// Other queued invitations are dropped without being declined.
		_challengeQueue.Clear();
		_processingInvitation = false;
    }

	/// <summary>
	/// Player Declines a friend invitation
	/// </summary>
	/// <param name="invitation"></param>
    public void Decline(Invitation invitation)
    {
		_invitationTimer.StopTimer();
		
		MultiplayerManager.Smartfox.ChallengeDecline(invitation);

		_processingInvitation = false;
		
		// Declining frees the slot, so the next queued invitation is shown.
		GetNewInviteFromQue();  
    }
	
}

public class ChallengeObject : MonoBehaviour
{
	public string challangeType;
	public int gameId;
	public int gamevariationId;
	public int inviteePlayerId;
	
	
	public ChallengeObject(string _type, int _gameId, int _gamevariationId, int inviteePlayerId)
	{
		this.challangeType = _type;
		this.gameId = _gameId;
		this.gamevariationId = _gamevariationId;
		this.inviteePlayerId = inviteePlayerId;
	}
	
	public ChallengeObject()
	{
		
	}
}

/// <summary>
/// Pairs an invitation with its arrival time, read from Time.realtimeSinceStartup, which keeps
/// counting regardless of time scale.
/// </summary>
public class ChallengeQueObject
{
	public Invitation CurrInvitation;
	public float TimestampInvitationArived;
	
	public ChallengeQueObject(Invitation _invitation, float _timeSinceStartup)
	{
		CurrInvitation			= _invitation;
		TimestampInvitationArived	= _timeSinceStartup;
	}
}
