using UnityEngine;
using System.Collections.Generic;

namespace SynoRo
{
	/**
	 * All bullets that move straight and disintegrate somehow (hitting something, a time limit, thrust loss or whatever)
	 * can inherit this class to have the common behaviour already provided.
	 * 
	 * A bullet that is an event (like a laser or an area effect) shouldn't inherit this class.
	 */ 
	[RequireComponent(typeof(Animator))]
	public abstract class StandardBulletController : BulletController
	{
		// Whether it's flying normally or disintegrating
		private State m_state;
		// When reaching 0, the bullet starts moving.
		private float m_pausedTimer;
		// Used to avoid damaging the same Hitable again in consecutive frames.
		private HashSet<Hitable> m_hitablesThatWereDamaged;

		private CircleCollider2D m_circleCollider;

		private Animator m_animator;

		protected StandardBulletController()
		{
		}

		/// <summary>
		/// Fetch components.
		/// </summary>
		public void Awake()
		{
			m_animator = GetComponent<Animator>();
			m_circleCollider = GetComponent<CircleCollider2D>();
		}

		/// <summary>
		/// Setup.
		/// </summary>
		public override void Start()
		{
			base.Start();

			m_pausedTimer = BulletDefinition.standardBullet.initialPauseDuration;

			if (BulletDefinition.standardBullet.blockedByShieldsOnly)
			{
				m_hitablesThatWereDamaged = new HashSet<Hitable>();
			}
		}

		/// <summary>
		/// Move the bullet using the custom logic provided by the inherited class.
		/// </summary>
		public void Update()
		{
			if (m_state == State.Normal)
			{
				// Remember where the bullet was before moving it
				Vector3 oldPosition = this.transform.position;		

				// While paused, the bullet stays still, but collisions are still checked, with a
				// zero-length cast.
				if (m_pausedTimer <= 0)
				{
					MoveBullet();
				}
				else
				{
					m_pausedTimer = Mathf.Max(m_pausedTimer - Time.deltaTime, 0);
				}

				// If the bullet has crashed against a TerrainProp
				bool hit;
				if (BulletDefinition.standardBullet.blockedByShieldsOnly)
				{
					hit = DetectCollisionsForBulletsBlockedByShieldsOnly(oldPosition);
				}
				else
				{
					hit = DetectCollisionsForNormalBullet(oldPosition);
				}

				// If I didn't collide against anything and I must self-destroy...
				if (!hit && ShouldSelfDestroy())
				{
					m_state = State.Disintegrating;
					m_animator.SetTrigger("Disappear");
					if (BulletDefinition.standardBullet.enableExplosion == EnableExplosionOptions.Always)
					{
						DoExplosionDamage();
					}
				}

				// Do my thang *after* the animation will have been updated
				AfterUpdate();
			}
		}

		/// <summary>
		/// Called at the end of each Update while the bullet is flying.
		/// </summary>
		protected virtual void AfterUpdate()
		{
		}

		// To be implemented by inherited classes
		protected abstract void MoveBullet();
		protected abstract bool ShouldSelfDestroy();

		private bool DetectCollisionsForNormalBullet(Vector3 oldPosition)
		{
			bool hit = false;

			if (m_circleCollider != null)
			{
				Vector2 direction = transform.position - oldPosition;
				float distance = direction.magnitude;
				direction.Normalize();
				int layerMask = SynoRoRoot.AppSettings.GetDetectionLayerMaskForBulletLayer(gameObject.layer);
				RaycastHit2D hit2D = Physics2D.CircleCast(oldPosition, m_circleCollider.radius, direction, distance, layerMask);
				if (hit2D.collider != null)
				{
					// The bullet is moved back to the contact point so the Hit animation plays
					// where it struck.
					transform.position = oldPosition + (Vector3)(direction * hit2D.distance);
					Hitable hitable = hit2D.collider.gameObject.GetComponentInParent<Hitable>();
					if (hitable != null)
					{
						// Damage is applied even if the target is invulnerable. The Hitable
						// decides what happens, and the shield sound below still plays.
						hitable.TakeHit(BulletDefinition.standardBullet.damageDealt);
					}
					m_state = State.Disintegrating;
					m_animator.SetTrigger("Hit");
					if (m_hitAudioSource != null)
					{
						m_hitAudioSource.Play();
					}
					if (hitable != null && hitable.IsInvulnerable && m_hitShieldAudioSource != null)
					{
						m_hitShieldAudioSource.Play();
					}
					if (BulletDefinition.standardBullet.enableExplosion == EnableExplosionOptions.OnHit 
						|| BulletDefinition.standardBullet.enableExplosion == EnableExplosionOptions.Always)
					{
						DoExplosionDamage();
					}
					hit = true;
				}
			}

			return hit;
		}

		private bool DetectCollisionsForBulletsBlockedByShieldsOnly(Vector3 oldPosition)
		{
			bool hit = false;

			if (m_circleCollider != null)
			{
				Vector2 direction = transform.position - oldPosition;
				float distance = direction.magnitude;
				direction.Normalize();
				int layerMask = SynoRoRoot.AppSettings.GetDetectionLayerMaskForBulletLayer(gameObject.layer);
				int hits = Physics2D.CircleCastNonAlloc(oldPosition, m_circleCollider.radius, direction, m_hits, distance, layerMask);
				bool anyHitableWithoutShieldsIsDamaged = false;
				bool anyHitableWithShieldsIsDamaged = false;
				HashSet<Hitable> hitablesToDamage = new HashSet<Hitable>();
				for (int i = 0; i < hits; ++i)
				{
					RaycastHit2D hit2D = m_hits[i];
					if (hit2D.collider != null)
					{
						Hitable hitable = hit2D.collider.GetComponentInParent<Hitable>();
						if (hitable != null)
						{
							if (hitable.IsInvulnerable)
							{
								anyHitableWithShieldsIsDamaged = true;
							}
							else
							{
								hitablesToDamage.Add(hitable);
								anyHitableWithoutShieldsIsDamaged = true;
							}

							if (hitable.IsInvulnerable || !BulletDefinition.standardBullet.blockedByShieldsOnly)
							{
								transform.position = oldPosition + (Vector3)(direction * hit2D.distance);
								m_state = State.Disintegrating;
								m_animator.SetTrigger("Hit");
								if (BulletDefinition.standardBullet.enableExplosion == EnableExplosionOptions.OnHit 
									|| BulletDefinition.standardBullet.enableExplosion == EnableExplosionOptions.Always)
								{
									DoExplosionDamage();
								}
								hit = true;
								break;
							}
						}
					}
				}
				foreach (Hitable hitable in hitablesToDamage)
				{
					if (hitable != null && !m_hitablesThatWereDamaged.Contains(hitable))
					{
						hitable.TakeHit(BulletDefinition.standardBullet.damageDealt);
					}
				}
				// The set is replaced rather than merged, so leaving contact for a single frame
				// makes a Hitable damageable again.
				m_hitablesThatWereDamaged = hitablesToDamage;
				if (anyHitableWithoutShieldsIsDamaged && m_hitAudioSource != null)
				{
					m_hitAudioSource.Play();
				}
				if (anyHitableWithShieldsIsDamaged && m_hitShieldAudioSource != null)
				{
					m_hitShieldAudioSource.Play();
				}
			}

			// True only when the bullet was stopped, so ShouldSelfDestroy in Update is then not
			// checked.
			return hit;

		}

		/// <summary>
		/// Called by the Hit animation when the missile explodes after hitting something. 
		/// </summary>
		public void DoExplosionDamage()
		{
			int layerMask = SynoRoRoot.AppSettings.GetDetectionLayerMaskForBulletLayer(gameObject.layer);
			int hits = Physics2D.OverlapCircleNonAlloc(transform.position, BulletDefinition.standardBullet.explosionRadius, m_overlaps, layerMask);
			HashSet<Hitable> hitablesToDamage = new HashSet<Hitable>();
			for (int i = 0; i < hits; ++i)
			{
				Collider2D collider = m_overlaps[i];
				Hitable hitable = collider.gameObject.GetComponentInParent<Hitable>();
				if (hitable != null)
				{
					// A line-of-sight ray is cast up to explosionRadius. Only an invulnerable
					// non-trigger Hitable that lies before the target blocks the damage.
					int losHits = Physics2D.RaycastNonAlloc(transform.position, hitable.transform.position - transform.position, m_hits, BulletDefinition.standardBullet.explosionRadius);
					bool los = true;
					for (int losHitIndex = 0; losHitIndex < losHits; ++losHitIndex)
					{
						Collider2D losCollider = m_hits[losHitIndex].collider;
						Hitable losHitable = losCollider.GetComponentInParent<Hitable>();
						if (losHitable != null && !m_hits[losHitIndex].collider.isTrigger)
						{
							if (hitable == losHitable)
							{
								break;
							}
							else if (losHitable.IsInvulnerable)
							{
								los = false;
								break;
							}
						}
					}

					if (los)
					{
						// The set ensures that a Hitable with several colliders in range takes
						// explosion damage only once.
						hitablesToDamage.Add(hitable);
					}
				}
			}
			foreach(Hitable hitable in hitablesToDamage)
			{
				hitable.TakeHit(BulletDefinition.standardBullet.explosionDamage);
			}
		}

		private enum State
		{
			Normal,
			Disintegrating,
		}

	}
}
