using UnityEngine;

/// <summary>
/// Watches the screen's size and raises the static OnResize when it changes (a rotation, a window
/// resized).
/// </summary>
public class ResizeManager : Singleton<ResizeManager>
{
	public delegate void ResizeDelegate();
	public static ResizeDelegate OnResize;

	private int _width;
	private int _height;

	public override void SingletonAwake()
	{
		_width = Screen.width;
		_height = Screen.height;
	}

	void Update()
	{
		if (Screen.width != _width || Screen.height != _height) {
			_width = Screen.width;
			_height = Screen.height;
			if (OnResize != null) {
				OnResize();
			}
		}
	}
}
