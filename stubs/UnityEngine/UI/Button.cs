// Stand-in for the Unity engine's UI Button (engine API used by src/; not the engine's code).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		// A tap on a button that is disabled or on an inactive object does nothing.
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled)
			{
				onClick.Invoke();
			}
		}
	}
}
