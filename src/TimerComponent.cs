/*
 * Countdown that runs in Update while active and calls a stored action when it reaches zero. It
 * also subtracts the time the application was inactive, reported through ApplicationManager's
 * OnActivated. Pause and continue keep the remaining time, while stop clears it.
 */
using UnityEngine;

public class TimerComponent : MonoBehaviour
{
    #region properties

    private float _timer;
    private bool _timerActive = false;
    private float _timeAmount;
    private System.Action _timeoutAction;

    #endregion


    #region timer

    void Start ()
    {
        ApplicationManager.Instance.OnActivated += Activated;
    }

    void OnDestroy()
    {
        ApplicationManager.Instance.OnActivated -= Activated;
    }

    private void Activated(int inactiveDuration)
    {
        if (_timerActive) {
            // With 10 seconds left and 15 inactive the value becomes -5, so the timer ends at once
            // and keeps the negative value.
            _timer -= inactiveDuration;
            if (_timer <= 0) {
                _timerActive = false;
                OnTimerEnd();
            }
        }
    }

    void Update()
    {
        // A timer at zero does not run even when active, so ContinueTimer after StopTimer has no
        // effect.
        if (_timerActive && _timer > 0) {
            _timer -= Time.deltaTime;
            if (_timer <= 0) {
                // Clamped so GetTimeLeft does not report a negative value from this path.
                _timer = 0;
            }

            if (_timer <= 0) {
                _timerActive = false;
                OnTimerEnd();
            }
        }
    }

    public void StartTimer (float time, System.Action timeoutAction)
    {
        _timeoutAction = timeoutAction;
        _timer = time;
        _timerActive = true;
    }

    public void PauseTimer ()
    {
        _timerActive = false;
    }

    public void ContinueTimer ()
    {
        _timerActive = true;
    }

    public void StopTimer ()
    {
        _timerActive = false;
        _timer = 0;
    }

    public float GetTimeLeft ()
    {
        return _timer;
    }

    public void OnTimerEnd()
    {
        if (_timeoutAction != null) {
            _timeoutAction();
        }
    }
    #endregion
}
