// Stand-in for the Unity engine's EventSystem (engine API used by src/; not the engine's code).
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
	}
}
