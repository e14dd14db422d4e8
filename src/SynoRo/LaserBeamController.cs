/*
 * Fires an instant beam when it starts. The beam casts a circle along its direction for the
 * configured length, damages each vulnerable Hitable it finds and stops at the first invulnerable
 * one. It then stretches the beam sprite to the end point, plays the Hit or Disappear animation
 * and the matching sounds.
 */
using UnityEngine;

namespace SynoRo
{
	public class LaserBeamController : BulletController
	{
		[Tooltip("The beam's SpriteRenderer. It will be scaled accordingly by this controller.")]
		public SpriteRenderer m_beamSpriteRenderer;

		CircleCollider2D m_circleCollider;
		Animator m_animator;
	
		public void Awake()
		{
			m_circleCollider = GetComponent<CircleCollider2D>();
			m_animator = GetComponent<Animator>();
		}

		public override void Start()
		{
			base.Start();
			// Rotates the object so its right axis points along the firing direction, which is the
			// axis the sprite is stretched on.
			transform.rotation = Quaternion.FromToRotation(Vector3.right, WorldDirection);

			Vector3 endPosition = CollideWithHitables();
		
			if (m_beamSpriteRenderer != null )
			{
				float newLength = ( endPosition - transform.localPosition ).magnitude;

				Vector3 newLocalScale = m_beamSpriteRenderer.transform.localScale;
				// Example: a beam 6 units long with a sprite 2 units wide gets an x scale of 3.
				newLocalScale.x = newLength / m_beamSpriteRenderer.sprite.bounds.size.x;
				m_beamSpriteRenderer.transform.localScale = newLocalScale;
			}
		}

		Vector3 CollideWithHitables()
		{
			Vector3 endPosition = transform.localPosition + WorldDirection * BulletDefinition.laserBeam.length;

			bool hit = false;
			bool hitShield = false;
			int layerMask = SynoRoRoot.AppSettings.GetDetectionLayerMaskForBulletLayer(gameObject.layer);
			// Results go into the inherited m_hits buffer, so hits beyond its size are not
			// reported.
			int count = Physics2D.CircleCastNonAlloc(transform.position, m_circleCollider.radius, WorldDirection, m_hits, BulletDefinition.laserBeam.length, layerMask);

			for (int i = 0; i < count; i++)
			{
				RaycastHit2D cast = m_hits[i];
				if (cast.collider != null)
				{
					Hitable h = cast.collider.GetComponentInParent<Hitable>();
					if (h != null)
					{
						if (h.IsInvulnerable)
						{
							// An invulnerable Hitable blocks the beam: the end point moves back to
							// its hit distance and any remaining hits in the buffer are skipped.
							endPosition = transform.localPosition + WorldDirection * cast.distance;
							hitShield = true;
							break;
						}
						else
						{
							h.TakeHit(BulletDefinition.laserBeam.damageDealt);
							hit = true;
						}
					}
				}
			}
			// Hit only reflects damage done; a beam that only meets a shield plays Disappear.
			if (hit)
				m_animator.SetTrigger("Hit");
			else
				m_animator.SetTrigger("Disappear");
		
			if (hit && m_hitAudioSource != null )
				m_hitAudioSource.Play ();
			
			if (hitShield && m_hitShieldAudioSource != null )
				m_hitShieldAudioSource.Play ();
			
			return endPosition;
		}
	}
}
