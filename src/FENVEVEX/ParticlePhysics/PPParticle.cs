/*
 * Represents a point mass in a Verlet simulation owned by the nearest PPObject among its parents,
 * which it joins on enable and leaves on disable. Velocity is implicit, as Position minus
 * PreviousPosition. Each step the owner calls AddForce, then _Integrate, then copies Position to
 * the transform.
 */
using UnityEngine;

namespace FENVEVEX.ParticlePhysics
{
	public class PPParticle : MonoBehaviour
	{
		public float Mass
		{
			get {return m_mass;}
			set {m_mass = value;}
		}
		
		/// <summary>
		/// Set only in Awake, so later Mass changes leave it unchanged.
		/// </summary>
		public float InvMass
		{
			get;
			private set;
		}
		
		public bool IsFixed
		{
			get {return m_isFixed;}
			set {m_isFixed = value;}
		}
		
		public Vector3 Position
		{
			get;
			set;
		}
		
		public Vector3 PreviousPosition
		{
			get {return m_previousPosition;}
		}
		
		public bool IsMoving
		{
			get {return !Mathf.Approximately(Position.x, m_previousPosition.x) || !Mathf.Approximately(Position.y, m_previousPosition.y) || !Mathf.Approximately(Position.z, m_previousPosition.z);}
		}
		
		[SerializeField]
		private bool m_isFixed;
		
		private Vector3 m_previousPosition;
		
		private Vector3 m_acceleration;

		private PPObject m_owningObject;
		
		[Tooltip("The particle's mass.")]
		[SerializeField]
		private float m_mass = 1.0f;

		public void OnValidate()
		{
			// Keeps InvMass finite: a mass of 0 becomes 0.0001, giving an InvMass of 10000.
			m_mass = Mathf.Max(m_mass, 0.0001f);
		}
		
		public void Awake()
		{
			InvMass = 1.0f / m_mass;
			
			Position = transform.position;
			m_previousPosition = transform.position;
			
			// Awake runs before OnEnable, so the owner is known at the first registration; with no
			// PPObject the particle is never simulated.
			m_owningObject = GetComponentInParent<PPObject>();
		}
		
		public void OnEnable()
		{
			if(m_owningObject != null)
			{
				m_owningObject._AddParticle(this);
			}
		}
		
		public void OnDisable()
		{
			if(m_owningObject != null)
			{
				m_owningObject._RemoveParticle(this);
			}
		}

		public void AddForce(Vector3 force)
		{
			m_acceleration += force * InvMass;
		}
		
		public void ResetVelocity()
		{
			m_previousPosition = Position;
		}
		
		public void _Integrate(float deltaTime, float damping)
		{
			if(IsFixed)
			{
				ResetVelocity();
			}
			else
			{
				// Verlet integration, simplified with current position = velocity + previous position

				Vector3 currentPosition = Position;

				// Example: previous y 0, current y 1, no force and damping 0.99 give a new y of
				// 1.99.
				Position = Position + damping * (currentPosition - m_previousPosition + m_acceleration * deltaTime * deltaTime);

				m_previousPosition = currentPosition;
			}

			// Forces are cleared even for fixed particles.
			m_acceleration = Vector3.zero;
		}
		
		public void _SyncGameObjectTransform()
		{
			// update the game object's transform

			transform.position = Position;
		}
	}
}
