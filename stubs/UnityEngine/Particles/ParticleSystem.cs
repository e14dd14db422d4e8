// Stand-in for the Unity engine's ParticleSystem (engine API used by src/; not the engine's code).
// No particles are simulated: the system keeps its settings, which the host sets as the prefab would
// (loop, duration, startLifetime and emissionRate default as in Unity), and particleCount is whatever the host says.

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_emissionEnabled = true;

		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public float emissionRate { get; set; } = 10f;
		public int particleCount { get; set; }

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		// Like Unity's module structs, a copy writes through to its system.
		public struct EmissionModule
		{
			readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem system)
			{
				m_system = system;
			}

			public bool enabled
			{
				get { return m_system.m_emissionEnabled; }
				set { m_system.m_emissionEnabled = value; }
			}
		}
	}
}
