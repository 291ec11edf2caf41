// Stand-in for UnityEngine.GUI: immediate-mode controls that answer the frame's click and typing, draw nothing, and record what was drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		// One control drawn this frame; rect is in GUI coordinates (pixels, y down from the top
		// left), group and scroll offsets applied.
		public struct FrameControl
		{
			public string kind;
			public string text;
			public Rect rect;

			public override string ToString()
			{
				return kind + " \"" + text + "\" (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ")";
			}
		}

		static readonly List<FrameControl> s_Controls = new List<FrameControl>();
		static readonly Stack<Vector2> s_Offsets = new Stack<Vector2>();
		static int s_Frame = -1;
		static Color s_Color = new Color(1f, 1f, 1f, 1f);
		static GUISkin s_Skin;
		static Vector2 s_Offset;
		static bool s_HaveClick;
		static bool s_ClickUsed;
		static Vector2 s_Click;
		static bool s_HaveFocus;
		static Rect s_FocusRect;

		// The OnGUI controls of the current frame (empty when nothing was drawn in it).
		public static List<FrameControl> FrameControls
		{
			get { Sync(); return s_Controls; }
		}

		public static Color color
		{
			get { Sync(); return s_Color; }
			set { Sync(); s_Color = value; }
		}

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = new GUISkin()); }
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", text, Absolute(position));
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			Record("Box", text, Absolute(position));
		}

		public static void Box(Rect position, Texture image, GUIStyle style)
		{
			Record("Box", "", Absolute(position));
		}

		// True in the frame the left button (or a touch) went down inside the rect, for the first
		// control drawn there.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Rect r = Absolute(position);
			Record("Button", text, r);
			return TakeClick(r);
		}

		// A click gives the field keyboard focus; the focused field gets the frame's typed
		// characters ('\b' or the Backspace key deletes one).
		public static string TextField(Rect position, string text, GUIStyle style)
		{
			Rect r = Absolute(position);
			text = text ?? "";
			if (TakeClick(r))
			{
				s_HaveFocus = true;
				s_FocusRect = r;
			}
			if (s_HaveFocus && r.x == s_FocusRect.x && r.y == s_FocusRect.y && r.width == s_FocusRect.width && r.height == s_FocusRect.height)
			{
				string typed = Input.inputString ?? "";
				if (typed.IndexOf('\b') < 0 && Input.GetKeyDown(KeyCode.Backspace))
					typed += '\b';
				foreach (char c in typed)
				{
					if (c == '\b')
					{
						if (text.Length > 0)
							text = text.Substring(0, text.Length - 1);
					}
					else if (!char.IsControl(c))
					{
						text += c;
					}
				}
			}
			Record("TextField", text, r);
			return text;
		}

		internal static void PushOffset(Vector2 delta)
		{
			Sync();
			s_Offsets.Push(s_Offset);
			s_Offset = new Vector2(s_Offset.x + delta.x, s_Offset.y + delta.y);
		}

		internal static void PopOffset()
		{
			Sync();
			if (s_Offsets.Count > 0)
				s_Offset = s_Offsets.Pop();
		}

		internal static Rect Absolute(Rect position)
		{
			Sync();
			return new Rect(position.x + s_Offset.x, position.y + s_Offset.y, position.width, position.height);
		}

		static void Record(string kind, string text, Rect rect)
		{
			s_Controls.Add(new FrameControl { kind = kind, text = text ?? "", rect = rect });
		}

		static bool TakeClick(Rect r)
		{
			if (!s_HaveClick || s_ClickUsed)
				return false;
			if (s_Click.x < r.x || s_Click.x >= r.x + r.width || s_Click.y < r.y || s_Click.y >= r.y + r.height)
				return false;
			s_ClickUsed = true;
			return true;
		}

		// Per-frame state starts over when Time.frameCount moves on; the click is read from Input
		// once and turned from screen (y up) to GUI (y down) coordinates.
		internal static void Sync()
		{
			if (Time.frameCount == s_Frame)
				return;
			s_Frame = Time.frameCount;
			s_Controls.Clear();
			s_Offsets.Clear();
			s_Offset = new Vector2(0f, 0f);
			s_Color = new Color(1f, 1f, 1f, 1f);
			s_ClickUsed = false;
			s_HaveClick = false;
			if (Input.GetMouseButtonDown(0))
			{
				Vector3 m = Input.mousePosition;
				s_HaveClick = true;
				s_Click = new Vector2(m.x, Screen.height - m.y);
			}
			else
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch t = Input.GetTouch(i);
					if (t.phase == TouchPhase.Began)
					{
						s_HaveClick = true;
						s_Click = new Vector2(t.position.x, Screen.height - t.position.y);
						break;
					}
				}
			}
			GUILayout.ResetFrame();
		}
	}
}
