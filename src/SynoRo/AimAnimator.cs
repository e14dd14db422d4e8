using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// This MonoBehaviour can be used to make a child of a GameObject controlled by ShooterController look towards a target.
	/// For example it can be used to make a turret barrel rotate towards a target when attached to the GameObject with ShooterController's child GameObject.
	/// </summary>
	public class AimAnimator : MonoBehaviour
	{
		// input
		[Tooltip("The ShooterController that this AimAnimator gets the aim angle from.")]
		public ShooterController m_shooterController;
		[Tooltip("Angle that brings this GameObject from its current orientation to 'looking upward' orientation.")]
		public float m_angleOffset;
		[Tooltip("Should the ShooterController's angle be taken as-is or inverted?")]
		public bool m_invertAngle;
		[Tooltip("If enabled, the orientation will be restricted to the given range.")]
		public bool m_enableAngleLimits;
		[Tooltip("Min angle limit.")]
		public float m_minAngleLimit;
		[Tooltip("Max angle limit.")]
		public float m_maxAngleLimit = 359.9f;
		[Tooltip("If enabled, the orientation is reset back to the original orientation when the referenced ShooterController looses the target. If disabled, the orientation will stay as it was the last time the ShooterController had a target.")]
		public bool m_resetOrientationWhenNoTarget;

		// internal
		private Quaternion m_originalLocalOrientation;
		private Quaternion m_minLimitOrientation;
		private Quaternion m_maxLimitOrientation;

		public void Awake()
		{
			// The original local rotation is cached once, so a later reset returns to the editor
			// pose and not to whatever aim was last applied.
			m_originalLocalOrientation = transform.localRotation;
			// Pre-allocate for the case the range is user as a restriction.
			m_minLimitOrientation = Quaternion.AngleAxis(m_minAngleLimit, Vector3.forward);
			// Limit orientations are built in world space around Z, so the clamp below assigns
			// them to transform.rotation directly.
			m_maxLimitOrientation = Quaternion.AngleAxis(m_maxAngleLimit, Vector3.forward);
		}

		public void Start()
		{
			if (m_resetOrientationWhenNoTarget)
			{
				// Only subscribed when resetting is wanted; otherwise losing the target leaves the
				// last aim untouched.
				m_shooterController.TargetAcquiredEvent.AddListener(OnShooterControllerTargetAcquired);
			}
			m_shooterController.AimAngleChangedEvent.AddListener(OnShooterControllerAimAngleChanged);
		}

		private void OnShooterControllerTargetAcquired(bool targetAcquired)
		{
			if (!targetAcquired)
			{
				transform.localRotation = m_originalLocalOrientation;
			}
		}

		private void OnShooterControllerAimAngleChanged(float angle)
		{
			// Inversion mirrors the angle, e.g. 90 becomes 270; an input of 0 gives 360, which is
			// the same orientation.
			float fixedAngle = m_invertAngle ? 360f-angle : angle;

			// Apply the orientation.
			transform.rotation = Quaternion.AngleAxis(m_angleOffset, Vector3.forward) * Quaternion.AngleAxis(fixedAngle, Vector3.forward);

			// Restrict the angle using the shortest side of the range.
			if (m_enableAngleLimits)
			{
				// The range test reads the world Z angle, as the clamp writes world rotation.
				if (!HYMath.IsAngleWithinRange(transform.eulerAngles.z, m_minAngleLimit, m_maxAngleLimit))
				{
					// Out of range, the rotation snaps to whichever limit is nearer by quaternion
					// angle, e.g. with limits 10 and 170, an aim at 200 snaps to 170.
					transform.rotation = Mathf.Abs(Quaternion.Angle(transform.rotation, m_minLimitOrientation)) <
										 Mathf.Abs(Quaternion.Angle(transform.rotation, m_maxLimitOrientation)) ?
											 m_minLimitOrientation : m_maxLimitOrientation;
				}
			}
		}
	}
}
