// Stand-in for the Unity engine's UI ScrollRect: keeps its settings and positions, moves nothing (engine API used by src/; not the engine's code).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;
		public float elasticity = 0.1f;
		public bool inertia = true;
		public float decelerationRate = 0.135f;
		public Vector2 velocity;
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;
	}
}
