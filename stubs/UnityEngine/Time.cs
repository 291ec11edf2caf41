// Stand-in for UnityEngine.Time: game time advanced by PlayerLoop a fixed step per frame, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = PlayerLoop.FrameSeconds;
		public static int frameCount { get; internal set; }

		// Also steps with the frames (not the wall clock), for the same reason.
		public static float realtimeSinceStartup { get; internal set; }
	}
}
