// Stand-in for UnityEngine.Input: touches, mouse, keys and scroll wheel as the player feeds them, one frame at a time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public static class Input
	{
		static readonly List<Touch> touchList = new List<Touch>();
		static Vector3 mouse;
		static bool mouseHeld, mouseDown, mouseUp;
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		static float scroll;
		static string typed = "";

		public static bool simulateMouseWithTouches = true;

		public static int touchCount { get { return touchList.Count; } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= touchList.Count)
				throw new ArgumentException("Index out of bounds.");
			return touchList[index];
		}

		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyCodeNames.Parse(name)); }

		public static float GetAxis(string axisName)
		{
			if (axisName == "Mouse ScrollWheel")
				return scroll;
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		public static string inputString { get { return typed; } }

		// Feeding, for the player and tests.

		/// <summary>Mouse position in screen pixels (y up) and the left button's state; a change of
		/// the button gives GetMouseButtonDown/Up for this frame.</summary>
		public static void SetMouse(Vector3 position, bool button0Down)
		{
			mouse = position;
			if (button0Down && !mouseHeld) mouseDown = true;
			if (!button0Down && mouseHeld) mouseUp = true;
			mouseHeld = button0Down;
		}

		/// <summary>The touches of this frame. Touches left in place are Stationary on later frames;
		/// Ended and Canceled ones are gone after the frame.</summary>
		public static void SetTouches(params Touch[] touches)
		{
			touchList.Clear();
			if (touches != null) touchList.AddRange(touches);
		}

		/// <summary>The key is down this frame and up the next.</summary>
		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
			keysHeld.Add(key);
		}

		public static void SetScroll(float amount) { scroll = amount; }

		public static void SetInputString(string text) { typed = text ?? ""; }

		/// <summary>Called by the frame driver after each frame: clears the per-frame state.</summary>
		public static void EndFrame()
		{
			mouseDown = false;
			mouseUp = false;
			keysUp.Clear();
			keysUp.UnionWith(keysHeld);
			keysHeld.Clear();
			keysDown.Clear();
			scroll = 0f;
			typed = "";
			for (int i = touchList.Count - 1; i >= 0; i--)
			{
				Touch t = touchList[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					touchList.RemoveAt(i);
					continue;
				}
				t.phase = TouchPhase.Stationary;
				touchList[i] = t;
			}
		}
	}
}
