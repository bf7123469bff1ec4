/*
 * Drives a UI marker from device acceleration. Each frame it stores the calibrated sample in a
 * six-slot history. Every arraySize frames it compares the average of the newest arraySize samples
 * with the previous average. When that change exceeds the slider's sensitivity, it moves a
 * normalized position in [-1,1] and scales it to half the rect size. The change size then picks a
 * new averaging window, which arraySize approaches one step per frame.
 */
using UnityEngine;

public class gyroTest : MonoBehaviour {

	Vector2 currentPos = Vector2.zero;
	[SerializeField]
	RectTransform currentPosition;

	[SerializeField]
	RectTransform accelaration;

	RectTransform self;
	float sensativty = 0.005f;
	[SerializeField]
	UnityEngine.UI.Text sensativtyText;
	[SerializeField]
	UnityEngine.UI.Slider sensativtySlider;
	[SerializeField]
	UnityEngine.UI.Text numberOfStepsText;
	[SerializeField]
	UnityEngine.UI.Slider numberOfSteps;
	[SerializeField]
	UnityEngine.UI.Toggle EnableDynamicSteps;
	int arraySize = 2;
	int targetArraySize = 2;
	int Counter = 0;
	[SerializeField]
	Vector3[] Acc = new Vector3[6];
	Vector3 LastAcc = Vector3.zero;
	Vector3 accDif = Vector3.zero;
	Vector3 zeroPoint = Vector3.zero;
	/// <summary>
	/// Half of this rect's size, holding height in x and width in y.
	/// </summary>
	Vector2 z = Vector2.zero;
	// Use this for initialization
	void Start () {
		self = (RectTransform)transform;
		Input.gyro.enabled = true;
		OnResize ();
		ResizeManager.OnResize += OnResize;
	}

	void OnDestroy()
	{
		ResizeManager.OnResize -= OnResize;
	}

	void Update () 
	{
		// Keeps Counter bounded; once it passes arraySize*20 it falls back by that amount, so
		// Counter % arraySize is still taken on the new value.
		if (Counter > arraySize*20) 
		{
			Counter -= arraySize * 20;
		}
		if (sensativtyText != null && sensativtySlider != null) 
		{
			// The slider value is rounded to three decimals, for example 0.00749 becomes 0.007,
			// and stored as the active sensitivity.
			sensativtyText.text = "Sensativty: " + (sensativty = Mathf.Round(sensativtySlider.value*1000f)/1000f).ToString();
		}
		if (numberOfSteps != null && numberOfStepsText != null) 
		{
			if((EnableDynamicSteps!=null && EnableDynamicSteps.isOn)||EnableDynamicSteps==null)
			{
				numberOfStepsText.text="numberOfSteps: "+Mathf.RoundToInt(arraySize);
			}
			else
			{
				numberOfStepsText.text="numberOfSteps: "+(arraySize=Mathf.RoundToInt(numberOfSteps.value));
			}
		}
		// With dynamic steps on, or with no toggle assigned, the window moves one step per frame
		// toward the target instead of jumping.
		if(arraySize<targetArraySize)
		{
			if((EnableDynamicSteps!=null && EnableDynamicSteps.isOn)||EnableDynamicSteps==null)
			{
				arraySize++;
			}
		}
		if(arraySize>targetArraySize)
		{
			if((EnableDynamicSteps!=null && EnableDynamicSteps.isOn)||EnableDynamicSteps==null)
			{
				arraySize--;
			}
		}
		z = new Vector2 (self.rect.height, self.rect.width) / 2f;
		Vector3 simList = Input.acceleration;
		Vector2 simList2 = Vector2.zero;
		if (Counter % arraySize == 0) 
		{
			// The target is chosen from the change measured in the previous window, before accDif
			// is recomputed below.
			deterUpdateSpeed(accDif);
			accDif=lastPosAvarage () - LastAcc;
			LastAcc=lastPosAvarage (); 
		}
		if (Vector3.Distance (Vector3.zero, accDif) > sensativty) 
		{
			// The window's change is spread over its frames, so one window moves the position by
			// the full difference in total, in the opposite direction.
			currentPos -= (Vector2)accDif/arraySize;

		}
		clampCurrentPos();
		simList2 = Vector2.Scale (currentPos, z);
		currentPosition.anchoredPosition = simList2;
		if (accelaration != null) 
		{
			accelaration.anchoredPosition=new Vector2(simList.normalized.x*z.x,simList.normalized.y*z.y);
		}
		// Samples are stored relative to zeroPoint, so the tilt at the last resize counts as rest.
		UpdateAcc (simList-zeroPoint);
		Counter += 1; 
	}

	public void OnResize()
	{
		// Calibrates the rest orientation from the current reading; Start calls it once and it
		// runs again on every resize.
		zeroPoint = Input.acceleration;
	}

	Vector2 SimulateGyro()
	{
		return new Vector2 (Input.GetAxis ("Horizontal"), Input.GetAxis ("Vertical"));
	}

	Vector3 lastPosAvarage()
	{
		Vector3 retVal = Vector3.zero;
		for (int a = 0; a<arraySize; a++) 
		{
			retVal+=Acc[a];
		}
		return retVal / (float)arraySize;
	}

	//0-last,n-first
	void UpdateAcc(Vector3 newPos)
	{
		for (int a = Acc.Length-1; a > 0; a--) 
		{
			Acc[a]=Acc[a-1];
		}
		Acc [0] = newPos;
	}
	void clampCurrentPos()
	{
		if (currentPos.x > 1) 
		{
			currentPos.x = 1;
		}
		if (currentPos.x < -1) 
		{
			currentPos.x = -1;
		}
		if (currentPos.y > 1) 
		{
			currentPos.y = 1;
		}
		if (currentPos.y < -1) 
		{
			currentPos.y = -1;
		}
	}
	/// <summary>
	/// Faster motion gives a shorter window. For example, speed 0.05 first sets 5, then 4, and
	/// stays 4. A speed of exactly 0.02 matches no branch and leaves the target unchanged.
	/// </summary>
	void deterUpdateSpeed(Vector3 diff)
	{
		float speed = Vector3.Distance (Vector3.zero, diff);
		if (speed < 0.02) 
		{
			targetArraySize = 6;
		}
		if (speed > 0.02) 
		{
			targetArraySize = 5;
		}
		if (speed > 0.04) 
		{
			targetArraySize = 4;
		}
		if (speed > 0.06) 
		{
			targetArraySize = 3;
		}
	}
}
