// Stand-in for UnityEngine.Touch: one finger's state, settable so the player can feed it.
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}
}
