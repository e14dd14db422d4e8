using UnityEngine;

namespace FENVEVEX.ParticlePhysics
{
	/// <summary>
	/// Keeps two particles at m_distance by moving each along the line between them, in proportion
	/// to the other's mass.
	/// </summary>
	public class PPDistanceConstraint : PPConstraint
	{
		public PPParticle m_particleA;
		public PPParticle m_particleB;
		[Tooltip("If enabled, the value entered manually in Distance is used. If disabled, the distance is automatically calculated from the particles' positions when this component is instantiated.")]
		public bool m_manualDistance;
		public float m_distance;
		[Tooltip("If true, the constrained particles can get closer than Distance to each other. If false, the distance is taken as a strict constraint and the particles will always be kept separated by that distance.")]
		public bool m_allowShorterDistance;
		
		public void OnValidate()
		{
			m_distance = Mathf.Max(m_distance, 0.0f);
		}
		
		public override void Awake()
		{
			base.Awake();
			
			if(!m_manualDistance)
			{
				if(m_particleA != null && m_particleB != null)
				{
					// Only runs when both particles are assigned; otherwise m_distance keeps its
					// inspector value.
					m_distance = Vector3.Distance(m_particleA.transform.position, m_particleB.transform.position);
				}
			}
		}
		
		public void Start()
		{

		}

		public override void _Solve() // solve the constraint (i.e. returns the particles to their contraint-satisfied state)
		{
			if(m_particleA != null && m_particleB != null)
			{ 
				// check for a fixed constraint (in which case it can't be solved)

				if(!m_particleA.IsFixed || !m_particleB.IsFixed)
				{
					Vector3 direction = m_particleB.Position - m_particleA.Position;
					float magnitude = direction.magnitude;

					// can't do anything if the vector has no magnitude (can't be normalized)
					// and if the constraint is only one-sided and the constrained particles are already close enough

					if(!Mathf.Approximately(magnitude, 0.0f) &&
					   (!m_allowShorterDistance || magnitude > m_distance))
					{
						direction.Normalize();

						// calculate each particle proportional contribution to fixing the constraint

						float contributionA, contributionB;

						// first check for the special cases

						if(m_particleA.IsFixed)
						{
							contributionA = 0.0f;
							contributionB = 1.0f;
						}
						else if(m_particleB.IsFixed)
						{
							contributionA = 1.0f;
							contributionB = 0.0f;
						}
						else // general case
						{
							// Each particle moves by the other's share of the total mass: masses 1
							// and 3 give contributions 0.75 and 0.25, so the heavier one moves
							// less.
							contributionA = 1.0f - m_particleA.Mass / (m_particleA.Mass + m_particleB.Mass);
							contributionB = 1.0f - m_particleB.Mass / (m_particleA.Mass + m_particleB.Mass);
						}

						// perform the constraint solving

						float offset = magnitude - m_distance;
						// A positive offset (too far apart) pulls A toward B and B toward A; a
						// negative offset pushes them apart.
						m_particleA.Position = m_particleA.Position + offset * contributionA * direction;
						m_particleB.Position = m_particleB.Position - offset * contributionB * direction;
					}
				}
			}
		}
	}
}
