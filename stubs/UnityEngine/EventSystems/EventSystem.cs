// Stand-in for UnityEngine.EventSystems EventSystem, StandaloneInputModule, BaseEventData and PointerEventData: plain holders (input is routed by the player).
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
	}

	public class StandaloneInputModule : MonoBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
