/*
 * Cycles three full-screen background images. Each image becomes opaque, is placed at one corner
 * and moves in a straight line toward the opposite side for fifteen seconds. At 85% of that time
 * the next image starts moving behind it, while the current image fades out over the remaining
 * 15%. Resize computes a 16:9 area, clears any running cycle, scales all three images to cover
 * that area and starts the cycle again from grass. Start and OnEnable connect Resize to
 * ResizeManager.OnResize, and OnDisable disconnects it and stops the pending coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MainMenuAnimation : MonoBehaviour
{
	/// <summary>
	/// White colour whose alpha the fade callback overwrites before assigning it to the fading
	/// image.
	/// </summary>
	private Color _textColor = new Color(1,1,1, 1);

	public RectTransform GrassBg;
	public RectTransform CityBg;
	public RectTransform DesertBg;
	/// <summary>
	/// Holds "grass", "desert", "city" or empty; empty makes StartNewBgAnimation fall to its
	/// default and begin with GrassBg.
	/// </summary>
	private string currentlyAnimated;
	
	private RectTransform localRt;
	private Rect ScreensizeRect;
	
	/// <summary>
	/// The image currently fading out; null makes the fade callback do nothing.
	/// </summary>
	Image currAnimatingBg;

	void Start()
	{
		localRt = gameObject.GetComponent<RectTransform>();
		ResizeManager.OnResize += Resize;

		Color alpha = new Color(1,1,1,0);
		GrassBg.GetComponent<Image>().color = alpha;
		DesertBg.GetComponent<Image>().color = alpha;
		CityBg.GetComponent<Image>().color = alpha;

		
		
		Resize();
	}
	
	// Start runs once; enabled again, the object takes back the resize listener and the background
	// cycle that OnDisable stopped.
	void OnEnable()
	{
		// localRt stays null until Start has run, so the first enable, which comes before Start,
		// does not subscribe twice.
		if (localRt != null)
		{
			Start();
		}
	}
	
	void OnDisable()
	{
		ResizeManager.OnResize -= Resize;
		StopAllCoroutines();
	}
	
	private void CalculateScreensizeRect()
	{
		// Enlarges one side so the area is exactly 16:9 and still covers the rect: 1000x500
		// becomes 1000x562.5, and 800x600 becomes about 1066.7x600.
		ScreensizeRect = localRt.rect;	
		
		float ratio = 9.0f/16.0f;
		float currentRatio = ScreensizeRect.height/ScreensizeRect.width;
		if (currentRatio < ratio)
		{
			ScreensizeRect.height = ScreensizeRect.width*9.0f/16.0f;
		}
		else
		{
			ScreensizeRect.width = ScreensizeRect.height*16.0f/9.0f;
		}
	}
	
	private void StartNewBgAnimation()
	{
		Color alpha = new Color(1,1,1,1);
		RectTransform firstBg;
		RectTransform secondBg;
		// Rotation is grass, desert, city, then grass again; firstBg is shown now, and secondBg is
		// the one that will follow it.
		switch(currentlyAnimated)
		{
		case "grass":
			firstBg = DesertBg;
			secondBg = CityBg;
			currentlyAnimated = "desert"; 
			break;
			
		case "desert":
			firstBg = CityBg;
			secondBg = GrassBg;
			currentlyAnimated = "city"; 
			break;
			
		case "city":
			firstBg = GrassBg;
			secondBg = DesertBg;
			currentlyAnimated = "grass";
			break;
			
		default:
			firstBg = GrassBg;
			secondBg = DesertBg;
			currentlyAnimated = "grass";
			break;	
		}
		
		alpha = new Color(1,1,1,1);
		firstBg.GetComponent<Image>().color = alpha;
		
		
		// The offsets are half the overhang past the 16:9 area; for example, size 1100x620 on
		// 1000x562.5 gives xDiff 50 and yDiff 28.75, a start at (50, -28.75) and a target x of -50
		// - (1102.2 - 1100) = -52.2.
		float xDiff = (firstBg.sizeDelta.x - ScreensizeRect.width) / 2;
		float yDiff = (firstBg.sizeDelta.y - ScreensizeRect.height) / 2;
		firstBg.localPosition = new Vector3(xDiff, -yDiff, firstBg.localPosition.z);
		Vector3 targetPos = new Vector3(-xDiff - (firstBg.sizeDelta.y * (16.0f/9.0f ) - firstBg.sizeDelta.x), yDiff, firstBg.localPosition.z);
		float sqrDistanceLeft = Mathf.Sqrt(xDiff * xDiff + yDiff * yDiff);
		float animationTime = 15.0f;
		
		Hashtable tweenParams = new Hashtable();
		tweenParams.Add("position", targetPos);
		tweenParams.Add("islocal", true);
		tweenParams.Add("time", animationTime);
		tweenParams.Add("easetype", iTween.EaseType.linear);
		iTween.MoveTo(firstBg.gameObject, tweenParams);
		
		StartCoroutine(StartNextAnimation(animationTime, firstBg, secondBg));
	}
	
	IEnumerator StartNextAnimation(float animationTime, RectTransform currBg, RectTransform nextBg)
	{
		// With a 15 s move this waits 12.75 s, so the next image starts before this one stops.
		yield return new WaitForSeconds(animationTime*0.85f);
		
		StartNewBgAnimation();
		// A lower sibling index is drawn earlier, so nextBg sits behind currBg and shows through
		// as currBg fades.
		currBg.SetSiblingIndex(1);
		nextBg.SetSiblingIndex(0);
		
		
		Color imageColor = new Color(1,1,1,1);
		nextBg.GetComponent<Image>().color = imageColor;
		
		imageColor = new Color(1,1,1,0);
		
		currAnimatingBg = currBg.GetComponent<Image>();
		
		// The fade lasts the remaining 2.25 s and so ends as the move ends; tweenOnUpdateCallBack
		// receives the values from 1 to 0 by name.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", animationTime*0.15f, "onupdatetarget", gameObject, "onupdate", "tweenOnUpdateCallBack", "easetype", iTween.EaseType.linear));
	}
	
	void tweenOnUpdateCallBack(float newValue)
	{
		// Resize clears this field, so a fade tween still running from the previous cycle stops
		// changing any image.
		if (currAnimatingBg == null)
		{
			return;
		}
		
		_textColor.a = newValue;
		currAnimatingBg.color = _textColor;
	}
	
	private void Resize()
	{
		CalculateScreensizeRect();
		StopAllCoroutines();
		
		currAnimatingBg = null;

		currentlyAnimated = string.Empty;

		Color alpha = new Color(1,1,1,0);
		GrassBg.GetComponent<Image>().color = alpha;
		DesertBg.GetComponent<Image>().color = alpha;
		CityBg.GetComponent<Image>().color = alpha;
		
		// ajdusting the drawing rects to maximum screen utilization
		GrassBg.GetComponent<Image>().SetNativeSize();
		CityBg.GetComponent<Image>().SetNativeSize();
		DesertBg.GetComponent<Image>().SetNativeSize();
		
		// Both sides must reach 110% of the 16:9 area, and the larger factor keeps the aspect
		// ratio: a native 2048x1024 on 1000x562.5 takes max(0.537, 0.604), giving about 1237x619.
		// GrassBg's native size sets the size of all three.
		float widthFactor = ScreensizeRect.width * 1.1f / GrassBg.rect.width;
		float heightFactor = ScreensizeRect.height * 1.1f / GrassBg.rect.height;
		
		float finalFactor = widthFactor;
		if(heightFactor > widthFactor)
			finalFactor = heightFactor;
		
		float newWidth  = GrassBg.rect.width * finalFactor;
		float newHeight = GrassBg.rect.height * finalFactor;
		
		Vector2 newSize = new Vector2(newWidth, newHeight);
		
		GrassBg.sizeDelta = newSize;
		CityBg.sizeDelta = newSize;
		DesertBg.sizeDelta = newSize;
		
		StartNewBgAnimation();
	}
}
