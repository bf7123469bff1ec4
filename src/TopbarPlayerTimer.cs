/*
 * Counts down a player's move time on a Text component, once per second, as mm:ss in a given
 * colour. StartTimer resets the count and launches the coroutine. The coroutine skips ticks while
 * the game is paused or the loader is showing, and raises OnTimerDone if it reaches zero while
 * still running. Smartfox events stop the countdown when the player disappears and set the running
 * flag again on reconnect.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TopbarPlayerTimer : MonoBehaviour {
	public delegate void DelegateTimeDone();
	public event DelegateTimeDone OnTimerDone;

	private Text timerDisplay = null;

	public bool timerRunning = false;
	public int secondsLeft = 0;

	[SerializeField]
	private Loader _loader;


	public void Awake(){
		timerDisplay = GetComponent<Text>();
		SetTimerText(string.Empty);
	}

	public void Start(){
		MultiplayerManager.Smartfox.OnPlayerDisappeared += StopTimer; 
		MultiplayerManager.Smartfox.OnRecconected += ReconnectGame;
	}

	private void OnDestroy(){

		MultiplayerManager.Smartfox.OnPlayerDisappeared -= StopTimer; 
		MultiplayerManager.Smartfox.OnRecconected -= ReconnectGame;
	}

	public void StartTimer(int seconds, string colour){
		secondsLeft = seconds;

		if(timerDisplay == null)
		{
			timerDisplay = GetComponent<Text>();
		}

		// Stops any earlier countdown so two coroutines never decrement secondsLeft at once, and
		// clears its running flag so the new one counts.
		StopAllCoroutines();
		timerRunning = false;
		
		// A coroutine can't start on an inactive object, so in that case only secondsLeft is
		// stored.
		if (!gameObject.activeInHierarchy)
			return;	

		StartCoroutine(timer(colour));

	}

	public void StopTimer(){
		timerRunning = false;
	}

	public void ReconnectGame(string opponentName,int timePerMove , int bufferTimeLeftPlayer1 , int bufferTimeLeftPlayer2)
	{
		timerRunning = true;
	}

	private IEnumerator timer(string colour){
		if(!timerRunning){
			timerRunning = true;	
			while(secondsLeft>0 && timerRunning){
				if (!MultiplayerManager.PauseHandler.GamePaused && !_loader.isActiveAndEnabled) {
					SetTimerText("<color=#" + colour + ">" + timeString(secondsLeft) + "</color>");
					secondsLeft--;
				}
				yield return new WaitForSeconds(1);
			}
			
			// Reaching zero while still running fires OnTimerDone. A stop, or a missing
			// subscriber, just blanks the text.
			if(timerRunning && OnTimerDone != null){
				timerRunning = false;
				OnTimerDone();
			} else {
				SetTimerText(string.Empty);
			}
		}   
	}
	
	private void SetTimerText(string text) {
		if (timerDisplay.gameObject.activeInHierarchy)
			timerDisplay.text = text;
	}

	/// <summary>
	/// Formats seconds as zero-padded minutes:seconds; for example, 125 gives 02:05.
	/// </summary>
	private string timeString(int length){
		int min = length/60;
		int sec = length%60;
		
		string sekunder;
		string minutter;
		
		if(sec<10) {
			sekunder = "0"+sec;
		} else {
			sekunder = ""+sec;
		}
		
		if(min<10) {
			minutter = "0" + min;
		} else {
			minutter = ""+min;
		}
		
		return minutter + ":" + sekunder;
	}
}
