// Stand-in for the Unity engine's GraphicRaycaster on a screen-space overlay canvas (engine API used by src/; not the engine's code).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
		// Adds the active graphics under this canvas whose rectangle holds the screen point, the one drawn
		// last (on top) first. Canvas units are screen pixels.
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic graphic = graphics[i];
				if (!graphic.isActiveAndEnabled)
				{
					continue;
				}
				Rect r = graphic.rectTransform.rect;
				Vector3 p = graphic.rectTransform.InverseTransformPoint(eventData.position);
				if (p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height)
				{
					resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject });
				}
			}
		}
	}
}
