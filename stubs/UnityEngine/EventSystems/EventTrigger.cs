// Stand-in for UnityEngine.EventSystems.EventTrigger and EventTriggerType: entries of callbacks run for a pointer event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Unity's EventTriggerType has further members after PointerClick, such as drag and scroll
	/// types; this stub keeps only these five.
	/// </summary>
	public enum EventTriggerType
	{
		PointerEnter = 0,
		PointerExit = 1,
		PointerDown = 2,
		PointerUp = 3,
		PointerClick = 4
	}

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		List<Entry> m_Delegates = new List<Entry>();

		public List<Entry> triggers
		{
			get { return m_Delegates; }
			set { m_Delegates = value; }
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerDown, eventData);
		}

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id && entry.callback != null)
					entry.callback.Invoke(eventData);
		}
	}
}
