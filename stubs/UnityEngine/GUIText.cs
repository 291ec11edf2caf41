// Stand-in for UnityEngine.GUIText: a legacy screen-space string placed by its transform (viewport units) and pixelOffset.
namespace UnityEngine
{
	public sealed class GUIText : GUIElement
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Vector2 pixelOffset { get; set; }
		public int fontSize { get; set; }
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

		// No font metrics: a character is 0.6 of the font size wide and a line 1.2 of it tall; the
		// anchor says which point of that box sits at the element's position.
		internal override Rect ScreenRect(float left, float bottom, float width, float height)
		{
			Vector2 size = GUIStyle.TextSize(text, fontSize);
			Vector3 p = transform.position;
			float x = left + p.x * width + pixelOffset.x;
			float y = bottom + p.y * height + pixelOffset.y;
			int column = (int)anchor % 3;
			int row = (int)anchor / 3;
			return new Rect(x - size.x * column * 0.5f, y - size.y + size.y * row * 0.5f, size.x, size.y);
		}
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}
}
