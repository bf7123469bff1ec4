using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A menu with a scrolling list. Its items are pooled: ObjectsPool holds the items made from the
/// ItemParent template; the shown ones stand in ActiveContainer and the parked ones wait in the hidden
/// InactiveContainer to be reused. A press on an item is handed on through OnObjectPressed.
/// </summary>
public class ScrollAbleMenuBase : MenuBase
{
	public delegate void ObjectPressedDelegate(int id);
	public ObjectPressedDelegate OnObjectPressed;

	[SerializeField]
	protected Transform ActiveContainer;
	[SerializeField]
	protected Transform InactiveContainer;
	[SerializeField]
	protected GameObject ItemParent;
	[SerializeField]
	protected FakeScrollBar fakeScrollBar;
	[SerializeField]
	protected GameObject loadingIndicator;

	protected List<ScrollableMenuItemBase> ObjectsPool = new List<ScrollableMenuItemBase>();
	protected bool loading;

	/// <summary>
	/// The template and the parked items are not shown.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		HideUnshown();
	}

	protected override void HideUnshown()
	{
		ItemParent.SetActive(false);
		InactiveContainer.gameObject.SetActive(false);
	}

	/// <summary>
	/// Scrolls the list: 1 shows its top, 0 its bottom.
	/// </summary>
	protected void SetViewLocation(float position)
	{
		fakeScrollBar.SetPosition(position);
	}

	protected void SetLoading(bool loading)
	{
		this.loading = loading;
		loadingIndicator.SetActive(loading);
	}
}

/// <summary>
/// The list's scroll bar: it scrolls the list to a position, and shows its bar only while the list
/// shows at least MinItmemsNeedToEnableScrollBar items.
/// </summary>
public class FakeScrollBar : MonoBehaviour
{
	public ScrollRect scrollRect;
	public GameObject bar;
	public int MinItmemsNeedToEnableScrollBar;

	public void SetPosition(float position)
	{
		scrollRect.StopMovement();
		scrollRect.verticalNormalizedPosition = position;
	}

	void Update()
	{
		int shown = 0;
		if (scrollRect.content != null)
		{
			foreach (Transform item in scrollRect.content)
			{
				if (item.gameObject.activeSelf)
				{
					shown++;
				}
			}
		}
		bar.SetActive(shown >= MinItmemsNeedToEnableScrollBar);
	}

	void OnDisable()
	{
		bar.SetActive(false);
	}
}
