using UnityEngine;

namespace FENVEVEX.ParticlePhysics {
	/// <summary>
	/// Keeps the constrained particle at its rest angle from the reference around the pivot, and at
	/// its rest distance.
	/// </summary>
	public class PPAngleConstraint : PPConstraint 
	{
		[Tooltip("Factor in the range [0, 1] that controls how stiff the constraint is. Set it to 1 to make it completely stiff; lower numbers makes it more spongy.")]
		public float m_stiffness = 0.9f;

		[UnityEngine.Serialization.FormerlySerializedAs("m_particleB")]
		public PPParticle m_constrainedParticle;
		[UnityEngine.Serialization.FormerlySerializedAs("m_pivotParticle")]
		public PPParticle m_pivotParticle;
		[UnityEngine.Serialization.FormerlySerializedAs("m_particleA")]
		public PPParticle m_referenceParticle;

		// The rest rotation of the constrained particle, as 
		// canculated by m_referenceParticle, m_constrainedParticle, and m_pivotParticle.
		Quaternion m_restRotation = Quaternion.identity;

		// The distance between m_constrainedParticle and m_pivotParticle,
		// which we want to keep constant.
		float m_distance;

		/// <summary>
		/// Rest angle and distance are captured once, from positions at Awake. If any particle is
		/// unset, the rotation stays identity and the distance stays zero.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			if( m_referenceParticle != null && 
			    m_constrainedParticle != null && 
			    m_pivotParticle != null)
			{
				m_restRotation = CalculateAngularOffsetBetweenParticles(m_referenceParticle, 
				                                                        m_constrainedParticle,
				                                                        m_pivotParticle);
				m_distance = (m_constrainedParticle.Position - m_pivotParticle.Position).magnitude;
			}
		}

		// Use this for initialization
		public void Start () 
		{
		}

		/// <summary>
		/// Generate a rotation that represents the angular offset from the vector from pivot to a, 
		/// to the vector from pivot to b.
		/// </summary>
		private static Quaternion CalculateAngularOffsetBetweenParticles(PPParticle a, PPParticle b, PPParticle pivot)
		{
			Quaternion rotation;

			var normalizedOffsetVectorToA = (a .Position - pivot .Position).normalized;
			var normalizedOffsetVectorToB = (b .Position - pivot .Position).normalized;

			var dot = Vector3.Dot (normalizedOffsetVectorToA, normalizedOffsetVectorToB);

			// Opposite vectors leave FromToRotation's axis undefined. The fallback turns 180
			// degrees about Z, which assumes motion in the XY plane.
			if (!Mathf.Approximately (dot, -1.0f)) {
				rotation = Quaternion.FromToRotation (normalizedOffsetVectorToA, normalizedOffsetVectorToB);
			}
			else 
			{
				// If the pivot is between A and B, FromToRotation breaks. Do this instead.
				rotation = Quaternion.AngleAxis (180, Vector3.forward);
			}

			return rotation;
		}

		private static void RotateParticleAroundPoint(PPParticle particle, Vector3 pivot, Quaternion rotation)
		{
			var resultVector = particle.Position - pivot;
			resultVector = rotation * resultVector;
			particle.Position = resultVector + pivot;
		}

		public override void _Solve ()
		{
			// Fixed particles are never moved by this constraint.
			if (m_referenceParticle != null && 
			    m_constrainedParticle != null && 
			    m_pivotParticle != null &&
			    m_constrainedParticle .IsFixed == false)
			{
				var currentAngularOffset = CalculateAngularOffsetBetweenParticles (m_referenceParticle, 
				                                                                   m_constrainedParticle,
				                                                                   m_pivotParticle);
		        // Rotation that carries the current offset back to the rest offset.
		        var restToOffsetRotation = Quaternion.Inverse(currentAngularOffset) * m_restRotation;

				// Sometimes, due to floating point errors, rotating particles causes an extraneous 180 rotation to occur on a random axis.
				// This will restrict the allowed axis to just Z.
				float angle;
				Vector3 axis;
				restToOffsetRotation .ToAngleAxis (out angle, out axis);
				var axisIsJustZ = Mathf .Approximately (Mathf .Abs (Vector3 .Dot (axis .normalized, Vector3 .forward)), 1.0f);
				var isExactlyZeroDegreeRotation = Mathf .Approximately (angle, 0.0f);

				// A correction about any axis other than ±Z is dropped, unless its angle is zero.
				if( !axisIsJustZ && !isExactlyZeroDegreeRotation )
				{
					restToOffsetRotation = Quaternion.identity;
				}
				
				// Stiffness 1 applies the full correction and 0.5 half the angle. Unclamped, so
				// values outside [0, 1] overshoot or reverse.
				var rotationModifier = Quaternion.SlerpUnclamped (Quaternion .identity, restToOffsetRotation, m_stiffness);

				RotateParticleAroundPoint (m_constrainedParticle, 
				                           m_pivotParticle.Position,
				                           rotationModifier);

				// After rotating, the particle is pushed back to exactly m_distance from the
				// pivot.
				var delta = m_constrainedParticle.Position - m_pivotParticle.Position;

				// Sometimes due to rounding errors the distance gets messed up.
				// This will fix that.
				if( !Mathf.Approximately (delta.sqrMagnitude, 0.0f) ) //Because Normalize() throws a divByZero error.
				{
					delta.Normalize ();

					m_constrainedParticle .Position = 
						m_pivotParticle .Position + delta * m_distance;
				}

			}
		}
	}

}
