/*
 * Confirmation popup that shows a message and raises a confirm or cancel event from the matching
 * button call. It scales itself in and out with iTween. Both Confirm and Cancel close the window
 * after their listeners have run, and the close animation ends by deactivating the game object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupWindow : MonoBehaviour
{
    #region properties

    [SerializeField]
    private Text Message;

    public delegate void ConfirmDelegate();
    public event ConfirmDelegate OnConfirm;

    public delegate void CancelDelegate();
    public event CancelDelegate onCancel;
    #endregion

    #region interface

    public void Confirm()
    {
        if (OnConfirm != null)
        {
            OnConfirm();
        }
        // Closing after the callback means listeners run while the popup is still shown.
        close();
    }

    public void Cancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        close();
    }

    public void Open(string message)
    {
        Message.text = message;
        open();
    }

    #endregion

    #region animation

    private void close()
    {
		// Scale is set to full first so the shrink always starts from full size.
		transform.localScale = Vector3.one;
		
		Hashtable hash = new Hashtable ();
		hash.Add("scale", Vector3.zero);
		hash.Add("time", 0.2f);
		hash.Add("delay", 0.2f);
		// iTween calls CloseCompleted by name on this game object when the tween ends, so renaming
		// that method stops the popup from being hidden.
		hash.Add("oncomplete", "CloseCompleted");
		hash.Add("oncompletetarget", gameObject);
		hash.Add("easetype", iTween.EaseType.easeInOutBack);
		
		iTween.ScaleTo(gameObject, hash);
    }
    
    private void CloseCompleted()
    {
        gameObject.SetActive(false);
    }
    
    private void open()
    {
        // Activated before scaling, since a deactivated game object does not update its tween.
        gameObject.SetActive (true);
        transform.localScale = Vector3.zero;
        
        Hashtable hash = new Hashtable ();
        hash.Add("scale", Vector3.one);
        hash.Add("time", 0.2f);
        hash.Add("delay", 0.2f);
        hash.Add("easetype", iTween.EaseType.easeOutBack);
        
        iTween.ScaleTo(gameObject, hash);
    }
    #endregion  
}
