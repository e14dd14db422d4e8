/*
 * Moves a standard bullet whose direction turns toward its target at a limited angular speed each
 * frame, and destroys it once it is farther than the maximum range from where it started.
 */
using UnityEngine;

namespace SynoRo
{
	public class HomingBulletController : StandardBulletController
	{
		Vector3 m_startingLocalPosition;

		public override void Start()
		{
			base.Start();
			m_startingLocalPosition = transform.localPosition;
		}

		protected override void MoveBullet()
		{
			if( Target != null )
			{
				// The Vector2 drops z, so steering happens only in the x-y plane.
				Vector2 targetDir = (Target.transform.position - transform.position).normalized;
				// The angular speed is in degrees per second and is converted to radians for this
				// frame; a magnitude delta of 0 keeps the direction's length unchanged.
				WorldDirection = Vector3.RotateTowards(WorldDirection, targetDir, BulletDefinition.standardBullet.homingBullet.angularSpeed * Mathf.Deg2Rad * Time.deltaTime, 0.0f);
			}

			transform.localPosition = transform.localPosition + WorldDirection * BulletDefinition.standardBullet.homingBullet.speed * Time.deltaTime;
		}

		protected override bool ShouldSelfDestroy ()
		{
			// Distance is measured in local space from the position captured in Start.
			float distanceFromInitPosition = Vector3.Distance(m_startingLocalPosition, transform.localPosition);
			return distanceFromInitPosition > BulletDefinition.standardBullet.maxRange;
		}

	}
}
