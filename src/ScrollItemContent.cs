/*
 * Lays out a horizontal row of scrollItems and snaps the row to the nearest item after a drag.
 * Start spaces the items evenly around the holder's center. OnBeginDrag, OnSwipeInput and
 * OnEndDrag are public handlers for the start, middle and end of a drag, and SelectItemOnPress
 * jumps straight to an item. The selected item is drawn at full alpha and the rest at half, and
 * OnScrollItemClicked reports the chosen index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollItemContent : MonoBehaviour {
	public delegate void ScrollItemClickedDelegate(int toggleId);
	public ScrollItemClickedDelegate OnScrollItemClicked;

	public GameObject[] scrollItems;

	public int itemDistance = 10;
	public int itemWidth = 100;

	public ScrollRect scrollRect;
	public GameObject checkmark;

	private RectTransform scrollItemHolder;

	private float lastUpdatePos = 0;
	private float startPos = 0;
	private float displacement = 0;
	private int closestItemId = 0;
	private int newX = 0;
	private Vector3 newPos;
	private int selectedId = 0;

	private int amount;
	private int i;
	private GameObject currGameObject;
	private Image currImage;
	private Color currColor;

	void Awake () {
		startPos = transform.localPosition.x;
	}

	void Start () {
		scrollItemHolder = GetComponent<RectTransform> ();
		amount = scrollItems.Length;

		// Example with three items, itemWidth 100 and itemDistance 10: totalWidth is 320, the
		// holder becomes 480 wide and xPos is -110. The items sit at -110, 0 and 110.
		int totalWidth = (itemWidth * amount) + (itemDistance * (amount-1));
		scrollItemHolder.sizeDelta = new Vector2(totalWidth+(totalWidth/2), scrollItemHolder.sizeDelta.y);

		int xPos = ((-1 * (totalWidth/2)) + (itemWidth/2));
		for (i = 0; i < amount; ++i) {
			currGameObject = scrollItems[i];
			if (i == 0) {
				Vector3 newLocalPos = currGameObject.transform.localPosition;
				newLocalPos.x = xPos;
				currGameObject.transform.localPosition = newLocalPos;
			} else {
				Vector3 newLocalPos = currGameObject.transform.localPosition;
				newLocalPos.x = xPos + ((itemWidth+itemDistance) * i);
				currGameObject.transform.localPosition = newLocalPos;
			}
		}
	}
	
	public void OnBeginDrag() {
		checkmark.SetActive(false);
		ChangeItemAlpha (-1);
	}

	public void OnSwipeInput() {
		// Rounds the offset to the nearest slot by adding half an item width away from zero before
		// the int cast truncates. With 100 and 10, an offset of 170 becomes 220 and slot 2, while
		// -40 becomes -90 and slot 0.
		displacement = transform.localPosition.x - startPos;
		if (displacement > 0) {
			displacement = displacement + itemWidth/2;
		} else {
			displacement = displacement - itemWidth/2;
		}
		closestItemId = (int) (displacement / (itemWidth+itemDistance));

		// Slot 0 maps to index 3 and slot 2 to index 1.
		selectedId = 6 - (closestItemId + 3);
		ChangeItemAlpha (selectedId);
	}

	public void OnEndDrag() {
		displacement = transform.localPosition.x - startPos;
		if (displacement > 0) {
			displacement = displacement + itemWidth/2;
		} else {
			displacement = displacement - itemWidth/2;
		}
		closestItemId = (int) (displacement / (itemWidth+itemDistance));

		// Example: slot 2 puts the row at x 220.
		newX = closestItemId*(itemWidth+itemDistance);
		newPos = transform.localPosition;
		newPos.x = newX;
		transform.localPosition = newPos;

		checkmark.SetActive(true);
		scrollRect.StopMovement();
		selectedId = 6 - (closestItemId + 3);
		if (OnScrollItemClicked != null) {
			OnScrollItemClicked(selectedId);
		}
		ChangeItemAlpha (selectedId);
	}

	public void SelectItemOnPress(int itemId) {
		// Inverse of the drag mapping: item 1 gives slot 2 and item 3 gives slot 0.
		closestItemId = 6 - itemId - 3;

		newX = closestItemId*(itemWidth+itemDistance);
		newPos = transform.localPosition;
		newPos.x = newX;
		transform.localPosition = newPos;

		checkmark.SetActive(true);
		scrollRect.StopMovement();

		if (OnScrollItemClicked != null) {
			OnScrollItemClicked(itemId);
		}
		ChangeItemAlpha (itemId);
	}

	private void ChangeItemAlpha(int selectedId) {
		// An index outside the array, such as the -1 from OnBeginDrag, dims every item.
		amount = scrollItems.Length;

		for (i = 0; i < amount; ++i) {
			currGameObject = scrollItems[i];
			currImage = currGameObject.GetComponent<Image>();
			if (i == selectedId) {
				currColor = currImage.color;
				currColor.a = 1.0f;
				currImage.color = currColor;
			} else {
				currColor = currImage.color;
				currColor.a = 0.5f;
				currImage.color = currColor;
			}
		}
	}

	void Update () {
	
	}
}
