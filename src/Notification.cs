/*
 * Slides a notification panel in by animating its anchoredPosition.x, holds it for three seconds,
 * then slides it back to x = 0 and raises OnClosed. Show fills the header from the message sender
 * and starts the slide in; Accept and Decline report the choice to MultiplayerManager.Messages and
 * then close early. iTween drives both slides through UpdateTween and calls TweenInCompleted or
 * TweenOutCompleted by name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Notification : MonoBehaviour
{
	/// <summary>
	/// Raised only when the slide out finishes, not when TweenOut returns early.
	/// </summary>
	public ClosedDelegate OnClosed;
	public delegate void ClosedDelegate();

	[SerializeField]
	private AvatarScript _avatar;
	[SerializeField]
	private Text _title;

	private RectTransform _rectTranform;
	private Vector2 _pos;
	private bool _tweeningIn;
	private bool _tweeningOut;
	private MessageObj _messageObj;

	protected MessageObj MessageObj { get { return _messageObj; } }

	public virtual void Show(MessageObj messageObj)
	{
		_messageObj = messageObj;
		SetHeaderInfo(messageObj.sender.displayName, messageObj.sender.avatarImageId);
		TweenIn();
	}

	public virtual void AcceptPressed()
	{
		MultiplayerManager.Messages.AcceptMessage(_messageObj.messageId);
		ClosePressed();
	}

	public virtual void DeclinePressed()
	{
		MultiplayerManager.Messages.DeclineMessage(_messageObj.messageId);
		ClosePressed();
	}

	public virtual void ClosePressed()
	{
		Debug.Log("ClosePressed!");
		// Cancels the pending three-second DelayClose so only this close acts on the panel.
		StopAllCoroutines();
		TweenOut();
	}

	private void SetHeaderInfo(string displayName, string avatarImageId)
	{
		_title.text = displayName;
		_avatar.SetImage(avatarImageId);
	}

	private void TweenIn()
	{
		if (_tweeningIn)
		{
			return;
		}
		_tweeningIn = true;
		_rectTranform = GetComponent<RectTransform>();
		// Keeps the current y so UpdateTween moves the panel only along x.
		_pos = _rectTranform.anchoredPosition;
		Hashtable hash = new Hashtable();
		hash.Add("from", _pos.x);
		// Slides to the panel's own width: for a 400-wide rect, x eases from its current value to
		// 400 over 0.5 seconds.
		hash.Add("to", _rectTranform.rect.width);
		hash.Add("time", 0.5f);
		hash.Add("onupdate", "UpdateTween");
		hash.Add("easetype", "easeOutCubic");
		hash.Add("oncompletetarget", gameObject);
		hash.Add("oncomplete", "TweenInCompleted");
		iTween.ValueTo(gameObject, hash);
	}

	private void TweenInCompleted()
	{
		_tweeningIn = false;
		StartCoroutine(DelayClose(3f));
	}

	private IEnumerator DelayClose(float delay)
	{
		yield return new WaitForSeconds(delay);
		TweenOut();
	}

	private void TweenOut()
	{
		if (_tweeningOut)
		{
			return;
		}
		_tweeningOut = true;
		_rectTranform = GetComponent<RectTransform>();
		_pos = _rectTranform.anchoredPosition;
		// At x = 0 or less the panel counts as hidden: no tween runs and OnClosed is not raised.
		if (_pos.x <= 0)
		{
			_tweeningOut = false;
			return;
		}
		Hashtable hash = new Hashtable();
		hash.Add("from", _pos.x);
		hash.Add("to", 0);
		hash.Add("time", 0.25f);
		hash.Add("onupdate", "UpdateTween");
		hash.Add("oncompletetarget", gameObject);
		hash.Add("oncomplete", "TweenOutCompleted");
		iTween.ValueTo(gameObject, hash);
	}

	private void TweenOutCompleted()
	{
		_tweeningOut = false;
		if (OnClosed != null)
		{
			OnClosed();
		}
	}

	private void UpdateTween(float x)
	{
		_pos.x = x;
		_rectTranform.anchoredPosition = _pos;
	}

}
