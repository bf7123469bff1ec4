/*
 * Shows a red dot and a message count on a button, refreshed from the MessageList of
 * MultiplayerManager.Messages whenever its added or removed events fire, and bounces the button
 * with iTween when messages are present early in a session. Start subscribes and draws the initial
 * state; OnDestroy unsubscribes the same handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageButtonIndicator : MonoBehaviour
{
	[SerializeField]
	private Image _redDot;
	[SerializeField]
	private Text _messageCount;

	/// <summary>
	/// Set by Animate and not cleared anywhere here, so the bounce plays at most once per
	/// component.
	/// </summary>
	private bool _animating = false;
	/// <summary>
	/// Running start offset for the chained tweens; ScaleTo adds _time to it before each step.
	/// </summary>
	private float _delay = 2f;
	private float _time = 0.3f;

	private void Start()
	{
		_animating = false;
		MultiplayerManager.Messages.OnMessageAdded += MessageAdded;
		MultiplayerManager.Messages.OnMessageRemoved += MessageRemoved;

		UpdateCount();
	}

	private void OnDestroy()
	{
		MultiplayerManager.Messages.OnMessageAdded -= MessageAdded;
		MultiplayerManager.Messages.OnMessageRemoved -= MessageRemoved;
	}

	private void MessageRemoved(int messageId)
	{
		UpdateCount();
	}

	private void MessageAdded(MessageObj messageObj)
	{
		UpdateCount();
	}

	private void UpdateCount()
	{
		if (MultiplayerManager.Messages.MessageList.Count == 0)
		{
			_messageCount.gameObject.SetActive(false);
			_redDot.gameObject.SetActive(false);
		}
		else
		{
			_messageCount.gameObject.SetActive(true);
			_redDot.gameObject.SetActive(true);
			// Counts above nine collapse to a fixed label: 12 messages shows "9+", 3 shows "3".
			string countString = MultiplayerManager.Messages.MessageList.Count > 9 ? "9+" : MultiplayerManager.Messages.MessageList.Count.ToString();
			_messageCount.text = countString;

			// The bounce only starts while SessionDuration is below 5.
			if (!_animating && MultiplayerManager.LoginHandler.SessionDuration < 5f)
			{
				Animate();
			}
		}
	}

	private void Animate()
	{
		_animating = true;
		// Bounce
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
		ScaleTo(new Vector3(1.2f, 1.2f, 1f));
		ScaleTo(new Vector3(1f, 1f, 1f));
	}

	private void ScaleTo(Vector3 scale)
	{
		// Adding before scheduling makes each 0.3-second step start when the previous one ends:
		// the first step begins at 2.3 and the twelfth at 5.6.
		_delay += _time;
		var hash = new System.Collections.Hashtable();
		hash.Add("scale", scale);
		hash.Add("time", _time);
		hash.Add("easetype", "linear");
		hash.Add("delay", _delay);
		iTween.ScaleTo(gameObject, hash);
	}

	private void Update()
	{

	}

}
