/*
 * Displays a loading overlay made of a spinning icon, a localized message, an optional second line
 * and an optional mm:ss countdown read from a TimerComponent. Show fills the texts and decides
 * whether the countdown is visible. FixedUpdate turns the icon and refreshes the countdown while
 * the overlay is active, and Hide deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{
    #region Fields

    public Image icon;
    public Text infoText;
    public Text infoText_2;
    public Text timerText;

    float _timeLeft;
    /// <summary>
    /// Timer handed to Show and read again on every FixedUpdate; null means no countdown.
    /// </summary>
    TimerComponent _timer = null;
    bool _timerFinished = true;

    #endregion
    

    #region Unity Functions

    void Start()
    {
    }

    void Update()
    {
    }

    #endregion

    #region Public

    /// <summary>
    /// _infoText is a key resolved through LanguageManager, while _extraText is shown as given. The
    /// countdown appears only when a timer is passed and its time left is above zero.
    /// </summary>
    public void Show(string _infoText = "", bool showCircle = true, TimerComponent timerComp = null, string _extraText = "")
    {
        _timer = timerComp;
        if (_timer == null)
        {
            _timerFinished = true;
        }
        else if (_timer.GetTimeLeft() == 0)
        {
            _timerFinished = true;
        }
        else
        {
            _timerFinished = false;
        }

        if (_timerFinished)
        {
            timerText.gameObject.SetActive(false);
        }
        else
        {
            if (_timer.GetTimeLeft() > 0)
            {
                timerText.gameObject.SetActive(true);
            }
        }

        icon.gameObject.SetActive(showCircle);

        infoText.text = LanguageManager.Instance.GetText(_infoText);

        if (_extraText == string.Empty)
        {
            infoText_2.text = string.Empty;
        }
        else
        {
            infoText_2.text = _extraText;
        }
      
        gameObject.SetActive(true);
    }

    void FixedUpdate()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Vector3 tmp = icon.transform.eulerAngles;
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so the icon turns 200 degrees per
        // second clockwise; with a 0.02 step that is 4 degrees per call.
        tmp.z += -200f * Time.deltaTime;
        icon.transform.eulerAngles = tmp;

        if (timerText.gameObject.activeInHierarchy && _timer != null)
        {
            // The cast drops fractions, so 65.9 becomes 65 and shows as 01:05.
            timerText.text = timeString((int)_timer.GetTimeLeft());
        }
    }

    /// <summary>
    /// Pads minutes and seconds to two digits and never wraps minutes into hours, so 3725 gives
    /// 62:05.
    /// </summary>
    string timeString(int length)
    {
        int minutes = length / 60;
        int seconds = length % 60;
        string seconds_string;
        string minutes_string; ;
        if (seconds < 10)
        {
            seconds_string = "0" + seconds;
        }
        else
        {
            seconds_string = seconds.ToString();
        }

        if (minutes < 10)
        {
            minutes_string = "0" + minutes;
        }
        else
        {
            minutes_string = minutes.ToString();
        }

        return minutes_string + ":" + seconds_string;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
