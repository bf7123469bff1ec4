/*
 * Shows one player's name, avatar, ready marker and move timer in a battle. init must run first:
 * it stores the player and the two timer colors and subscribes to the player's turn, info and
 * ready events, battle start, app reactivation and the timer's done event. OnDestroy removes these
 * handlers. Each turn first counts down the per-move time and then the buffer time, and
 * usingBufferTime tracks which phase runs. Activated subtracts the time the app spent inactive
 * from the running phase.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class PlayerTopbar : MonoBehaviour {
	public Text nameText;
	public TopbarPlayerTimer timer;
	public bool isYou;
	public AvatarScript Icon;
	private PlayerTypes playerType;
	public MPPlayer player;

	public MultiLanguageComponent readyText;

	private int timePerMove;
	private int bufferTime;
	private bool usingBufferTime;
	private bool _infoAlreadySet = false;

	private string bufferTimeColor;
	private string timePerMoveColor;

	void Start () {
	}

	void Awake() {
	}

	/// <summary>
	/// Example: secondsLeft 10, inactive 15, bufferTime 30. The 5 seconds that spill over restart
	/// the timer at 25 in the buffer color. With bufferTime 3 the phase still switches, but the
	/// clock is set to 0.
	/// </summary>
	private void Activated(int inactiveDuration) {
		if (!timer.timerRunning) {
			return;
		}
		if(!usingBufferTime) {
			if(timer.secondsLeft >= inactiveDuration) {
				timer.secondsLeft -= inactiveDuration;
			}
			else {
				inactiveDuration -= timer.secondsLeft;
				// If the buffer is also used up, the countdown ends without a buffer.
				if(bufferTime > inactiveDuration) {
					timer.StopTimer();
					timer.StartTimer(bufferTime - inactiveDuration, bufferTimeColor);
					usingBufferTime = true;
				}
				else {
					usingBufferTime = true;
					timer.secondsLeft = 0;
				}
			}
		}
		else {
			timer.secondsLeft -= inactiveDuration;
		}
	}

	public void init(MPPlayer player, string timePerMoveColor, string bufferTimeColor) {
		Debug.Log ("PlayerTopBar Init");
		this.player = player;
		this.timePerMoveColor = timePerMoveColor;
		this.bufferTimeColor = bufferTimeColor;
		MultiplayerManager.Battle.OnGameStarted += StartGame;
		Singleton<ApplicationManager>.Instance.OnActivated += Activated;

		// Only one of the two ready events is subscribed, chosen by player type. OnDestroy removes
		// both, and removing a handler never added leaves the event unchanged.
		if(player is HumanMPPlayer) {
			MultiplayerManager.Battle.OnUserReady += SetPlayerAsReady;
		}
		else {
			MultiplayerManager.Battle.OnOpponentReady += SetPlayerAsReady;
		}

		timer.OnTimerDone += OntimerComplete;
		player.OnTurn += onTurn;
		player.OnReady += onReady;
		player.OnInfoSet += onInfoSet;
		player.OnTurnEnded += onTurnEnded;
	}

	private void OnDestroy() {
		player.OnTurn -= onTurn;
		player.OnReady -= onReady;
		player.OnInfoSet -= onInfoSet;
		player.OnTurnEnded -= onTurnEnded;

		MultiplayerManager.Battle.OnGameStarted -= StartGame;
		MultiplayerManager.Battle.OnOpponentReady -= SetPlayerAsReady;
		MultiplayerManager.Battle.OnUserReady -= SetPlayerAsReady;
		Singleton<ApplicationManager>.Instance.OnActivated -= Activated;

		MultiplayerManager.Profiles.OnAvatarUpdated -= UpdateAvatar;

		timer.OnTimerDone -= OntimerComplete;

		player = null;
	}

	public void HideTimer() {
		timer.gameObject.SetActive (false);
	}

	public void ShowTimer() {
		timer.gameObject.SetActive(true);
	}

	private void StartGame() {
		SetPlayerAsReady(false);
	}

	private void OntimerComplete() {
		// The flag lets the buffer start once per turn. onTurn clears it for the next turn.
		if(!usingBufferTime) {
			usingBufferTime = true;
			timer.StartTimer(bufferTime, bufferTimeColor);
		}
	}

	protected void UpdateAvatar(string avatarId) {
		Icon.SetImage(avatarId);
	}

	private void onInfoSet(PlayerTypes playerType, string name, int timePerMove, int bufferTime) {
		this.playerType = playerType;
		this.timePerMove = timePerMove;
		this.bufferTime = bufferTime;

		nameText.text = name;
		// Half alpha dims the name until onTurn sets it to full white.
		nameText.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

		Debug.Log ("PlayerTopbar; onInfoSet ");

		if(this.playerType == PlayerTypes.HUMAN) {
			UpdateAvatar(MultiplayerManager.Profiles.UserProfileData.avatarImageId);
			if(!_infoAlreadySet) {
				// Guards against a second subscription when the info is set again.
				MultiplayerManager.Profiles.OnAvatarUpdated += UpdateAvatar;
				_infoAlreadySet = true;
			}
		}
		else {
			if(MultiplayerManager.Profiles.OpponentProfileData != null) {
				UpdateAvatar(MultiplayerManager.Profiles.OpponentProfileData.avatarImageId);
			}
		}
	}

	private void onReady(PlayerTypes playerType) {
	}

	private void onTurn(PlayerTypes playerType, int _timePerMove, int bufferTimeLeft) {
		ShowTimer();
		timer.StopTimer();
		timePerMove = _timePerMove;
		// Every topbar shows and stops its timer on a turn event. Only the one whose stored
		// playerType matches restarts it, takes the remaining buffer and brightens its name.
		if (this.playerType == playerType) {
			bufferTime = bufferTimeLeft;
			timer.StartTimer(timePerMove, timePerMoveColor);
			nameText.color = Color.white;
			usingBufferTime = false;
		}
	}


	private void onTurnEnded(PlayerTypes playerType) {
		HideTimer();
		nameText.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		timer.StopTimer();
	}

	private void SetPlayerAsReady(bool ready) {
		if(readyText) {
			readyText.gameObject.SetActive(ready);
		}
	}

}
