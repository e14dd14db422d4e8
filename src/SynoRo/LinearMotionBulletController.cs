/*
 * Moves a standard bullet in a straight line at a constant speed, facing where it travels, and
 * destroys it once it is past the maximum range from its start.
 */
using UnityEngine;

namespace SynoRo
{
	public class LinearMotionBulletController : StandardBulletController
	{
		Vector3 m_startingLocalPosition;

		public override void Start()
		{
			base.Start();
			m_startingLocalPosition = transform.localPosition;
		}
		
		protected override void MoveBullet()
		{
			transform.localPosition += WorldDirection * BulletDefinition.standardBullet.linearMotionBullet.speed * Time.deltaTime;
			// Aligns the object's up axis with the direction of travel.
			transform.rotation = Quaternion.FromToRotation(Vector3.up, WorldDirection);
		}

		protected override bool ShouldSelfDestroy ()
		{
			float distanceFromInitPosition = Vector3.Distance(m_startingLocalPosition, transform.localPosition);
			return distanceFromInitPosition > BulletDefinition.standardBullet.maxRange;
		}
	}
}
