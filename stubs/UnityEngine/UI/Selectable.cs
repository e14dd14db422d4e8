// Stand-in for the Unity engine's UI Selectable, base of Button and InputField (engine API used by src/; not the engine's code).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public Image image;
		public SpriteState spriteState;
	}
}
