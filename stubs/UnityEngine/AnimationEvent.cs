// Stand-in for UnityEngine.AnimationEvent: a message a clip sends to its GameObject at a given time.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public float time;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

		public AnimationEvent() { }
	}
}
