/*
 * Form field marker that shows a check image for a valid value or an error text for an invalid
 * one, shifting the filled text up to make room for the error. Init records the text's anchored
 * position on first use. Configure and pointer presses both call Init when needed, so the default
 * is whatever position the text has at that first call. Pressing the field hides the error and
 * restores that position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RegisterInputField : MonoBehaviour, IPointerDownHandler
{
    public bool IsOk
    {
        get { return _isOk; }
    } 

    [SerializeField]
    private Text _invalidText;
    [SerializeField]
    private Text _filledText;
    [SerializeField]
    private Image _checkImage;

    private bool _isOk;    
    private bool _initialized = false;

    private Vector2 _filledTextDefaultPos;
    /// <summary>
    /// 25 units higher in anchored y than the default; a default of (0, 10) gives (0, 35).
    /// </summary>
    private Vector2 _filledTextInvalidPos;

    public void Configure(bool isOk, string invalidText, bool userIsEditing=false)
    {
        if (!_initialized) {
            Init();
        }

        _isOk = isOk;
        _checkImage.gameObject.SetActive(_isOk);

        // Invalid with an empty message hides the error. With a message and no editing, it shows
        // the error and shifts the text. While editing, only the text turns red and the layout is
        // left as it is.
        if (!_isOk) {
            if (invalidText == string.Empty) {
                _invalidText.gameObject.SetActive(false);
                _filledText.GetComponent<RectTransform>().anchoredPosition = _filledTextDefaultPos;
            }
            else if (!userIsEditing){
                _invalidText.gameObject.SetActive(true);
                _filledText.GetComponent<RectTransform>().anchoredPosition = _filledTextInvalidPos;
            }
            else{
                _filledText.GetComponent<Text>().color = new Color(149f/255, 21f/255, 21f/255);
            }

            // The error text is updated in every invalid branch, even where it stays hidden.
            _invalidText.text = invalidText;
        }
        else {
            _invalidText.gameObject.SetActive(false);
            _filledText.GetComponent<RectTransform>().anchoredPosition = _filledTextDefaultPos;

            // While editing a valid value the color goes back to the normal brown; when not
            // editing the color is left unchanged, so a red from an earlier edit remains.
            if (userIsEditing) {
                _filledText.GetComponent<Text>().color = new Color(123f/255, 90f/255, 75f/255);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_initialized) {
            Init();
        }

        // Only the layout is reset here; the check image and text color stay as Configure left
        // them.
        _filledText.GetComponent<RectTransform>().anchoredPosition = _filledTextDefaultPos;
        _invalidText.gameObject.SetActive(false);
    }

    private void Init()
    {
        _initialized = true;

        _filledTextDefaultPos = _filledText.GetComponent<RectTransform>().anchoredPosition;
        _filledTextInvalidPos = _filledTextDefaultPos + new Vector2(0, 25);
    }
}
