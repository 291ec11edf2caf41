// Stand-in for UnityEngine.Screen and ScreenOrientation: the screen the player sets up.
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5,
		Landscape = 3
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; } = 96f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = -2;
	}
}
