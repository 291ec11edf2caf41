// Stand-in for UnityEngine.UI.Button: a uGUI button whose onClick the player invokes when a tap hits it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}
}
