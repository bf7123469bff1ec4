// Stand-in for the game engine (UnityEngine): the device. The screen has a fixed size, the input is a
// mouse that the console screen moves and presses (one event a frame), and the device lies still.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27, G = 103, W = 119 }

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
	}

	public static class Input
	{
		struct PointerEvent { public Vector2 position; public bool down; }

		static readonly Queue<PointerEvent> _events = new Queue<PointerEvent>();
		static bool _down, _up;

		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }

		/// <summary>The console screen has no keyboard: no key goes down.</summary>
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		/// <summary>The pointer is a mouse, so there are no touches.</summary>
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>A device lying still, face up.</summary>
		public static Vector3 acceleration { get { return new Vector3(0, 0, -1); } }
		public static Gyroscope gyro { get; } = new Gyroscope();

		/// <summary>Queues a press (down) or release of the mouse at a screen point, for one frame each.</summary>
		internal static void QueuePointer(Vector2 position, bool down) { _events.Enqueue(new PointerEvent { position = position, down = down }); }

		internal static bool Pending { get { return _events.Count > 0; } }

		/// <summary>Called by the engine at the start of each frame: the next queued event, if any, is this frame's.</summary>
		internal static void NextFrame()
		{
			_down = _up = false;
			if (_events.Count == 0) return;
			PointerEvent e = _events.Dequeue();
			mousePosition = e.position;
			if (e.down) _down = true; else _up = true;
		}

		internal static void Reset() { _events.Clear(); _down = _up = false; mousePosition = Vector3.zero; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>A phone held upright.</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
