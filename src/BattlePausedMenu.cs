/*
 * Pause screen with a countdown and a vote-to-resume flow. Show resets it to the vote prompt with
 * the resume button enabled. Either vote, from the opponent or from the local player, replaces the
 * prompt with a localized message. The local vote also disables the button and sends the resume
 * request.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattlePausedMenu : MenuBase
{
    public GameObject opponentVotedText;
    public GameObject voteToResumeText;
    public MultiLanguageComponent pauseTimer;
    public TimerComponent timerComp;
    public Button resumeButton;
    
    public void Show()
    {
        opponentVotedText.SetActive(false);
        voteToResumeText.SetActive(true);
        resumeButton.interactable = true;
        Open();
    }

    void Update()
    {
        // The countdown is drawn only when a TimerComponent is assigned, and the time is truncated
        // to whole units.
        if (timerComp != null)
        {
            float timer = timerComp.GetTimeLeft();
            string timeString = StrategoUtil.GetTimeString((int)timer);
            pauseTimer.ShowText(timeString);
        }
    }

    public void OnOpponentVotedToResume()
    {
        voteToResumeText.SetActive(false);
        opponentVotedText.SetActive(true);
        MultiLanguageComponent opponentVotedTextComponent = opponentVotedText.GetComponent<MultiLanguageComponent>();
        opponentVotedTextComponent.ShowTextWithIds("OPPONENT_VOTED");
    }

    public void OnResumePressed()
    {
        Debug.Log("BattlePauseMenu; OnResumePressed; send rewume request");
        voteToResumeText.SetActive(false);
        opponentVotedText.SetActive(true);
        MultiLanguageComponent opponentVotedTextComponent = opponentVotedText.GetComponent<MultiLanguageComponent>();
        opponentVotedTextComponent.ShowTextWithIds("YOU_VOTED");
        // Disabling the button keeps the request to one send per Show.
        resumeButton.interactable = false;

        MultiplayerManager.PauseHandler.SendResumeRequest();
    }
}
