using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base of every menu. Show opens it through Open, which shows the menu on top of the others and
/// pops its panel in; OpenCompleted follows when that tween ends. Close hides it, and ClosePressed (the
/// close button) closes it. OnMenuOpen and OnMenuClose tell their listeners the menu's name. Many
/// subclasses declare their own Awake without calling this one, so Open and Close need nothing from it.
/// </summary>
public class MenuBase : MonoBehaviour
{
	public delegate void MenuDelegate(string menuName);
	public static MenuDelegate OnMenuOpen;
	public static MenuDelegate OnMenuClose;

	/// <summary>
	/// The panel that pops in on Open and stands higher while the player types.
	/// </summary>
	public GameObject menu;
	public GameObject content;
	public GameObject leftButton;
	public GameObject rightButton;

	/// <summary>
	/// How far the panel moves up while the player types in one of its fields, so the phone's
	/// keyboard does not cover them.
	/// </summary>
	protected Vector3 TweenDist = Vector3.zero;

	private const float OpenTime = 0.25f;
	private bool _animateButtons;
	private bool _movedForKeyboard;
	private Vector3 _restPosition;

	#region MonoBehaviour Inherited
	protected virtual void Awake()
	{
	}
	#endregion MonoBehaviour Inherited

	#region Public Methods
	public virtual void Show()
	{
		Open();
	}

	/// <summary>
	/// The panel's scale is restored before it pops in from half size, as a tween (the attack
	/// animation's close) may have shrunk it.
	/// </summary>
	public void Open()
	{
		gameObject.SetActive(true);
		content.SetActive(true);
		HideUnshown();
		transform.SetAsLastSibling();

		iTween.Stop(menu);
		menu.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		iTween.ScaleTo(menu, iTween.Hash("scale", Vector3.one, "time", OpenTime, "easetype", iTween.EaseType.easeOutBack,
			"oncomplete", "OpenCompleted", "oncompletetarget", gameObject));

		if (OnMenuOpen != null)
		{
			OnMenuOpen(name);
		}
	}

	/// <summary>
	/// Only a menu that was open tells the listeners it closed.
	/// </summary>
	public virtual void Close()
	{
		bool wasOpen = gameObject.activeSelf;
		if (_movedForKeyboard)
		{
			iTween.Stop(menu);
			menu.transform.localPosition = _restPosition;
			_movedForKeyboard = false;
		}
		gameObject.SetActive(false);

		if (wasOpen && OnMenuClose != null)
		{
			OnMenuClose(name);
		}
	}

	public virtual void ClosePressed()
	{
		Close();
	}
	#endregion Public Methods

	#region Protected Methods
	/// <summary>
	/// Hides what the menu holds out of sight while it shows (a list's template and parked items).
	/// Open calls it, as many menus skip the Awake that would.
	/// </summary>
	protected virtual void HideUnshown()
	{
	}

	/// <summary>
	/// Called by iTween by name when the opening tween ends. Buttons set up for the animation pop in
	/// now, one after the other.
	/// </summary>
	protected virtual void OpenCompleted()
	{
		if (!_animateButtons)
		{
			return;
		}
		_animateButtons = false;
		if (leftButton != null)
		{
			AnimateItem(0f, leftButton, 0.2f);
		}
		if (rightButton != null)
		{
			AnimateItem(0.1f, rightButton, 0.2f);
		}
	}

	/// <summary>
	/// With true the left and right buttons wait at zero size until the menu has opened, then pop in;
	/// with false they stand at full size.
	/// </summary>
	protected void InitButtonsForAnimation(bool animate)
	{
		_animateButtons = animate;
		Vector3 scale = animate ? new Vector3(0f, 0f, 1f) : Vector3.one;
		if (leftButton != null)
		{
			leftButton.transform.localScale = scale;
		}
		if (rightButton != null)
		{
			rightButton.transform.localScale = scale;
		}
	}

	/// <summary>
	/// Pops an item in from zero to full size over time seconds, after delay seconds.
	/// </summary>
	protected void AnimateItem(float delay, GameObject item, float time)
	{
		item.transform.localScale = new Vector3(0f, 0f, 1f);
		iTween.ScaleTo(item, iTween.Hash("scale", Vector3.one, "time", time, "delay", delay, "easetype", iTween.EaseType.easeOutBack));
	}

	/// <summary>
	/// Called each frame by menus with input fields: while the player types in one of them the panel
	/// moves up by TweenDist, and back down when the typing ends.
	/// </summary>
	protected void CheckIfKeyboardMoved()
	{
		bool typing = false;
		foreach (InputField field in GetComponentsInChildren<InputField>())
		{
			typing |= field.isFocused;
		}
		if (typing == _movedForKeyboard)
		{
			return;
		}
		if (typing)
		{
			_restPosition = menu.transform.localPosition;
		}
		_movedForKeyboard = typing;
		iTween.MoveTo(menu, iTween.Hash("position", typing ? _restPosition + TweenDist : _restPosition, "islocal", true,
			"time", 0.2f, "easetype", iTween.EaseType.easeOutCubic));
	}
	#endregion Protected Methods
}
