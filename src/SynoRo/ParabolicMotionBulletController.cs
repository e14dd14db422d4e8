/*
 * Fires a standard bullet on a ballistic arc that reaches where the target was at launch after the
 * configured duration under constant gravity, and destroys it past the maximum range from its
 * start.
 */
using UnityEngine;

namespace SynoRo
{
	public class ParabolicMotionBulletController : StandardBulletController
	{
		Vector3 m_startingLocalPosition;
		Vector2 m_velocity;

		public override void Start()
		{
			base.Start();
			m_startingLocalPosition = transform.localPosition;
			float time = BulletDefinition.standardBullet.parabollicMotionBullet.duration;
			// Solves x = u·t and y = v·t + g·t²/2 for the launch velocity; Target must be set by
			// Start. Example: a target 4 units right and level, t = 2 and g = -2 give u = 2 and v
			// = 2.
			float u = (Target.transform.position.x - transform.position.x) / time;
			float v = (Target.transform.position.y - transform.position.y - 0.5f * BulletDefinition.standardBullet.parabollicMotionBullet.gravity * time * time ) / time;
			m_velocity = new Vector2(u,v);
		}

		protected override void MoveBullet()
		{
			// Each frame adds v·dt + g·dt²/2 before velocity gains g·dt, so the steps follow the
			// same arc the launch velocity was solved for.
			transform.localPosition += new Vector3(m_velocity.x * Time.deltaTime, (m_velocity.y * Time.deltaTime + 0.5f * BulletDefinition.standardBullet.parabollicMotionBullet.gravity * Time.deltaTime * Time.deltaTime), 0);
			// Aligns the object's up axis with the current velocity, so the bullet tilts along the
			// arc.
			transform.rotation = Quaternion.FromToRotation(Vector3.up, m_velocity);
			m_velocity = m_velocity + new Vector2 (0f, BulletDefinition.standardBullet.parabollicMotionBullet.gravity * Time.deltaTime);
		}
		
		protected override bool ShouldSelfDestroy ()
		{
			float distanceFromInitPosition = Vector3.Distance(m_startingLocalPosition, transform.localPosition);
			return distanceFromInitPosition > BulletDefinition.standardBullet.maxRange;
		}
	}
}
