// Stand-in for UnityEngine.GUIStyle, GUIStyleState, GUISkin, GUISettings and RectOffset: the style values the game sets and reads.
namespace UnityEngine
{
	[System.Serializable]
	public class GUIStyle
	{
		// Size used when fontSize is 0 (the font's own size in Unity).
		internal const int DefaultFontSize = 13;

		static GUIStyle s_None;

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public float fixedWidth { get; set; }

		public static GUIStyle none
		{
			get { return s_None ?? (s_None = new GUIStyle()); }
		}

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { textColor = other.normal.textColor };
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
		}

		// Approximate text box without font metrics: 0.6 of the size per character, 1.2 per line.
		internal static Vector2 TextSize(string text, int fontSize)
		{
			int size = fontSize > 0 ? fontSize : DefaultFontSize;
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
				if (line.Length > longest)
					longest = line.Length;
			return new Vector2(longest * size * 0.6f, lines.Length * size * 1.2f);
		}

		// Height of the text laid out in the given width, wrapping lines when wordWrap is set.
		internal float LayoutHeight(string text, float width)
		{
			int size = fontSize > 0 ? fontSize : DefaultFontSize;
			if (!wordWrap)
				return TextSize(text, fontSize).y;
			int perLine = System.Math.Max(1, (int)(width / (size * 0.6f)));
			int lines = 0;
			foreach (string line in (text ?? "").Split('\n'))
				lines += System.Math.Max(1, (line.Length + perLine - 1) / perLine);
			return lines * size * 1.2f;
		}
	}

	[System.Serializable]
	public class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
	}

	[System.Serializable]
	public sealed class GUISettings
	{
		public Color cursorColor { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUISettings settings { get; } = new GUISettings();
	}

	[System.Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

		public RectOffset()
		{
		}
	}
}
