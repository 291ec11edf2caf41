// Stand-in for UnityEngine.GUITexture: a legacy 2D image placed by its transform (viewport units) and pixelInset.
namespace UnityEngine
{
	public sealed class GUITexture : GUIElement
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Texture texture { get; set; }
		public Rect pixelInset { get; set; }
		public RectOffset border { get; set; } = new RectOffset();

		// As Unity: position and scale are in viewport units, the scale is centred on the position,
		// and pixelInset is added in pixels.
		internal override Rect ScreenRect(float left, float bottom, float width, float height)
		{
			Vector3 p = transform.position;
			Vector3 s = transform.localScale;
			Rect inset = pixelInset;
			return new Rect(
				left + (p.x - s.x * 0.5f) * width + inset.x,
				bottom + (p.y - s.y * 0.5f) * height + inset.y,
				s.x * width + inset.width,
				s.y * height + inset.height);
		}
	}
}
