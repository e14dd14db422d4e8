// Stand-in for the Unity engine's PointerEventData (engine API used by src/; not the engine's code).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}
}
