using UnityEngine;

/// <summary>
/// Swings the object about its local z axis as a single weight at PARTICLE_DISTANCE up from the
/// pivot, driven by inertia and an optional return force.
/// </summary>
public class RotatingWeightAnimation : MonoBehaviour
{
	[System.Serializable]
	public struct AngleLimits
	{
		[Tooltip("Minimum angle, in degress.")]
		public float min;
		[Tooltip("Minimum angle, in degress.")]
		public float max;
		[Tooltip("It controls how much velocity is conserved after bouncing at an angle limit. 0 = no bounce at all; 1 = full bounce.")]
		public float restitution;
	}

	public const float PARTICLE_DISTANCE = 1.0f;
	
	[Tooltip("This determines how hard it is for the object to rotate.")]
	public float m_rotationalInertia = 0.05f;
	[Tooltip("How much energy is removed from the system, given in the range [0, 1]. You can think of it as some sort of friction.")]
	public float m_damping = 0.05f;
	[Tooltip("In degrees per second.")]
	public float m_maxAngularVelocity = Mathf.Infinity;
	[Tooltip("Does the GameObject moving around induce forces due to inertia (e.g. when accelerating and braking)?")]
	public bool m_enableInertialForces = true;
	[Tooltip("If enabled, the system adds a force to try and keep the orientation that the GameObject originally had.")]
	public bool m_enableOrientationCorrection = true;
	[Tooltip("How strong the force that the system adds to try and keep the original orientation of the GameObject should be.")]
	public float m_orientationCorrectionForceMagnitude = 100.0f;
	public AngleLimits m_angleLimits = new AngleLimits{min=-30.0f, max=30.0f, restitution=0.0f};
	[Tooltip("If enabled, the orientation will be restricted to the given range.")]
	public bool m_enableAngleLimits;
	
	private float m_angularVelocity; // in degrees per second
	private float m_angularAcceleration; // in degrees per second squared
	
	private Vector2 m_oldPositionWorld; // used to calculate the object's acceleration and apply inertial forces
	private Vector2 m_oldLinearVelocityWorld;

	private float m_originalAngle;
	
	private Vector2 m_orientationCorrectionForce;

	public void Awake()
	{
		m_oldPositionWorld = transform.position;
		// Limits and orientation correction are measured from this starting angle, which OnDisable
		// also restores.
		m_originalAngle = transform.localEulerAngles.z;

		Quaternion z = Quaternion.AngleAxis(transform.localEulerAngles.z, Vector3.forward);
		// Built once from the starting angle, so changing the magnitude at runtime has no effect
		// until the next Awake.
		m_orientationCorrectionForce = z * (Vector3.up * m_orientationCorrectionForceMagnitude);
	}
	
	public void OnEnable()
	{
		// Without this, re-enabling after the object has moved would read the jump as a huge
		// acceleration.
		m_oldPositionWorld = transform.position;
	}

	public void OnDisable()
	{
		transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_originalAngle);
	}

	public void FixedUpdate()
	{
		// Kept so an angle limit can work out how far into this step the limit was reached.
		float oldAngle = transform.localEulerAngles.z;

		if(m_enableInertialForces)
		{
			ApplyInertialForces();
		}

		if(m_enableOrientationCorrection)
		{
			ApplyParentForceAtParticle(m_orientationCorrectionForce);
		}

		Integrate();

		if(m_enableAngleLimits)
		{
			float newAngle = transform.localEulerAngles.z;
			
			if(!HYMath.IsAngleWithinRange(newAngle, m_originalAngle + m_angleLimits.min, m_originalAngle + m_angleLimits.max))
			{
				// The direction of motion picks which limit was crossed.
				if(m_angularVelocity < 0.0f)
				{
					ApplyAngleLimit(m_originalAngle + m_angleLimits.min, m_angleLimits.restitution, oldAngle, Time.deltaTime);
				}
				else
				{
					ApplyAngleLimit(m_originalAngle + m_angleLimits.max, m_angleLimits.restitution, oldAngle, Time.deltaTime);
				}
			}
		}
	}

	public Vector2 CalculateParticleLocalPosition()
	{
		return (Vector3.up * PARTICLE_DISTANCE);
	}

	public Vector2 CalculateParticleTangent()
	{
		Vector2 particleLocalPosition = CalculateParticleLocalPosition();

		// rotate the particle's local position 90 degrees CCW to find the tangent

		return new Vector2(-particleLocalPosition.y, particleLocalPosition.x).normalized;
	}

	public void ApplyTorque(float torque)
	{
		// angular acceleration = torque / rotational inertia
		m_angularAcceleration += torque / m_rotationalInertia;
	}

	public void ApplyLocalForceAtParticle(Vector2 localForce)
	{
		// torque = tangent . force * radius (in our case, this is |particle local position|)
		
		Vector2 tangentLocal = CalculateParticleTangent();

		float localForceMagnitudeInTangentDirection = Vector2.Dot(localForce, tangentLocal);

		float torque = localForceMagnitudeInTangentDirection * PARTICLE_DISTANCE;

		ApplyTorque(torque);
	}

	public void ApplyParentForceAtParticle(Vector2 parentForce) // applies a force that comes from the parent in local space
	{
		// get the directions in world coordinates

		Vector2 forceWorld = (transform.parent != null) ? (Vector2)transform.parent.TransformDirection(parentForce) : parentForce;

		ApplyWorldForceAtParticle(forceWorld);
	}

	public void ApplyWorldForceAtParticle(Vector2 worldForce)
	{
		Vector2 localForce = transform.InverseTransformDirection(worldForce);

		ApplyLocalForceAtParticle(localForce);
	}

	private void Integrate()
	{
		// apply acceleration to the velocity
		m_angularVelocity += m_angularAcceleration * Time.deltaTime;
		
		// dampen the velocity
		m_angularVelocity *= (1.0f - m_damping);
		
		// make sure it doesn't get above the maximum angular velocity
		if(m_maxAngularVelocity != Mathf.Infinity)
		{
			// Clamping is skipped for the infinite default, leaving speed unbounded.
			m_angularVelocity = Mathf.Clamp(m_angularVelocity, -m_maxAngularVelocity, m_maxAngularVelocity);
		}

		// apply velocity to the rotation
		Quaternion deltaRotation = Quaternion.AngleAxis(m_angularVelocity * Time.deltaTime + 0.5f * m_angularAcceleration * Time.deltaTime * Time.deltaTime, Vector3.forward);
		transform.localRotation = transform.localRotation * deltaRotation;

		// zero the angular acceleration for a new cycle

		m_angularAcceleration = 0.0f;
	}

	private void ApplyInertialForces()
	{
		// apply inertial forces due to acceleration (in world coordinates)
		
		// calculate acceleration of the system (a = (vNEW - vOLD)/t). In our case, we have to do it twice (since we apply force once per frame): a = ((vNEW - vOLD1)/t - (vOLD2 - vOLD1)/t)/t
		// where vNEW is the latest velocity; vOLD1 is the most recent previous velocity; and vOLD2 is the velocity before vOLD1
		
		Vector2 velocityNowWorld = ((Vector2)transform.position - m_oldPositionWorld) / Time.deltaTime;

		// Needs two ticks of history; on the first tick after enable the old velocity is still
		// zero or stale, so one spurious kick can happen.
		Vector2 accelerationWorld = (velocityNowWorld - m_oldLinearVelocityWorld) / Time.deltaTime;
		
		// invert the acceleration in order to get the correct force direction, and apply it to the system as an inertial force
		
		Vector2 inertialForce = -1.0f * accelerationWorld;
		
		ApplyWorldForceAtParticle(inertialForce);
		
		// save previous position and previous velocity for the calculation in the next cycle
		
		m_oldPositionWorld = transform.position;
		
		m_oldLinearVelocityWorld = velocityNowWorld;
	}

	private void ApplyAngleLimit(float angleLimit, float restitution, float oldAngle, float elapsedTime)
	{
		// rewind the angle by the proper amount of time so that it's hitting the range limit, time wise, in this frame
		float rewindTime = Mathf.DeltaAngle(oldAngle, angleLimit) / m_angularVelocity;
		// time is at most the elapsed time since last frame (can't rewind past it)
		rewindTime = Mathf.Clamp(rewindTime, 0.0f, elapsedTime);
				
		// invert velocity by the restitution
		m_angularVelocity = -m_angularVelocity * m_angleLimits.restitution;
				
		// infer how far away the GameObject should be from the range limit after rewound time
		// calculate new position from that offset, the range limit, and the time after the limit was hit
		Vector3 newLocalEulerAngles = transform.localEulerAngles;
		// The remaining part of the step is spent moving back from the limit at the reflected
		// velocity; restitution 0 leaves it exactly on the limit.
		newLocalEulerAngles.z = angleLimit + m_angularVelocity * (elapsedTime - rewindTime);
		transform.localEulerAngles = newLocalEulerAngles;
	}
}
