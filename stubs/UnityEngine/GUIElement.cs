// Stand-in for UnityEngine.GUIElement: the legacy screen-space element (GUITexture, GUIText) with its screen rectangle and hit test.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
		// Unity screen coordinates: pixels, y up from the bottom left.
		public bool HitTest(Vector3 screenPosition, Camera camera = null)
		{
			Rect r = GetScreenRect(camera);
			return screenPosition.x >= r.x && screenPosition.x < r.x + r.width
				&& screenPosition.y >= r.y && screenPosition.y < r.y + r.height;
		}

		// The element's viewport is the whole screen, or the camera's pixel rectangle when one is given.
		public Rect GetScreenRect(Camera camera = null)
		{
			if (camera != null)
			{
				Rect p = camera.pixelRect;
				return ScreenRect(p.x, p.y, p.width, p.height);
			}
			return ScreenRect(0, 0, Screen.width, Screen.height);
		}

		internal virtual Rect ScreenRect(float left, float bottom, float width, float height)
		{
			return new Rect(left, bottom, 0, 0);
		}
	}
}
