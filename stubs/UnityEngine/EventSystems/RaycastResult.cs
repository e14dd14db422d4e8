// Stand-in for the Unity engine's RaycastResult (engine API used by src/; not the engine's code).
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }

		public bool isValid
		{
			get { return gameObject != null; }
		}
	}
}
