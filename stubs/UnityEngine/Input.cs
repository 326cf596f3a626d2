// Stands in for Unity's Input: plain state that the host or a test sets; the Down/Up sets clear after each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static Vector3 mousePosition { get; set; }
		public static readonly bool[] mouseButtons = new bool[3], mouseButtonsDown = new bool[3], mouseButtonsUp = new bool[3];
		public static bool GetMouseButton(int button) { return mouseButtons[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseButtonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseButtonsUp[button]; }

		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<string> buttons = new HashSet<string>();
		/// <summary>
		/// An axis or button name that was never set reads as 0 or false here, while Unity throws
		/// an ArgumentException for a name not set up in its input settings.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }

		internal static void EndFrame()
		{
			keysDown.Clear();
			for (int i = 0; i < 3; i++) mouseButtonsDown[i] = mouseButtonsUp[i] = false;
		}

		internal static void Reset()
		{
			EndFrame();
			touches = new Touch[0];
			mousePosition = Vector3.zero;
			for (int i = 0; i < 3; i++) mouseButtons[i] = false;
			keys.Clear(); axes.Clear(); buttons.Clear();
		}
	}
}
