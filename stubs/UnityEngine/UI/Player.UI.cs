// Host API of the engine stand-in: what the event system does when a finger taps a UI object (not engine API).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static partial class Player
	{
		// Sends a tap to the first object, from target up through its parents, that has an active click
		// handler, and calls every such handler on it (a Button runs its onClick).
		public static void Click(GameObject target)
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				bool handled = false;
				foreach (IPointerClickHandler handler in t.GetComponents<IPointerClickHandler>())
				{
					Behaviour behaviour = handler as Behaviour;
					if (behaviour == null || behaviour.isActiveAndEnabled)
					{
						handler.OnPointerClick(new PointerEventData(null));
						handled = true;
					}
				}
				if (handled)
				{
					return;
				}
			}
		}
	}
}
