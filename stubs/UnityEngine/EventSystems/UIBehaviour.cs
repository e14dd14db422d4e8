// Stand-in for the Unity engine's UIBehaviour, base of the UI components (engine API used by src/; not the engine's code).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}
	}
}
