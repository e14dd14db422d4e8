// Stand-in for the Unity engine's Mesh (engine API used by src/: the type only; not the engine's code).

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
	}
}
