// Stand-in for the Unity engine's AudioClip (engine API used by src/; not the engine's code).
// A clip is only a name and a length; the host makes one with the constructor.

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// Host API: a clip of the given length in seconds.
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }
	}
}
