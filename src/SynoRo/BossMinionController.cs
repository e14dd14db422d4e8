/*
 * Tracks a minion's health from a named health definition. It receives hits from all child
 * Hitables, fires Hit or Dead animator triggers, and measures its on-screen velocity for
 * VelocityVS.
 */
using UnityEngine;

namespace SynoRo
{
	public class BossMinionController : BaseCharacterController
	{
		// input

		public string m_healthDefinitionName;

		// internal
		private HealthDefinition m_healthDefinition;
		private Animator m_animator;
		private float m_health;
		private Vector3 m_oldPositionVS;
		private Vector3 m_velocityVS;

		private static int DEAD_ANIMATION_PARAMETER_HASH = Animator.StringToHash("Dead");
		private static int HIT_ANIMATION_PARAMETER_HASH = Animator.StringToHash("Hit");

		public override Vector3 VelocityVS
		{
			get { return m_velocityVS; }
		}

		public void Awake()
		{
			m_animator = GetComponentInChildren<Animator>();
			
			// Retrieve the health definition and use it to initialize the health amount.
			m_healthDefinition = HealthDefinitionManager.FindDefinition(SynoRoRoot.Loader.DecorateDefinitionName(m_healthDefinitionName));
			m_health = m_healthDefinition.Health;

			// Iterate through all child Hitables and set the listener for them.
			Hitable[] hitables = GetComponentsInChildren<Hitable>();
			for (int i=0; i<hitables.Length; ++i)
			{
				hitables[i].Listener = this;
			}
		}

		public void Start()
		{
			// Seeds the previous viewport position so the first Update measures real movement
			// rather than movement from the origin.
			m_oldPositionVS = GameController.Instance.Camera.Camera.WorldToViewportPoint(m_animator.transform.position);
		}

		public void Update()
		{
			FollowCamera camera = GameController.Instance.Camera;
			Vector3 positionVS = camera.Camera.WorldToViewportPoint(m_animator.transform.position);
			// Viewport units per second, e.g. a move of 0.01 in a 0.02 s frame gives 0.5.
			m_velocityVS = (positionVS - m_oldPositionVS) / Time.deltaTime;
			m_oldPositionVS = positionVS;
		}

		public override void OnHitableTookHit(Hitable hitable, float damage)
		{
			// respect the invincibility setting
			float effective_damage = UserSettings.m_enemiesTakeDamage ? damage : 0f;

			m_health -= effective_damage;
			// Once health is at or below zero every further hit, even of zero damage, fires Dead
			// again; otherwise Hit fires even when the setting reduced the damage to zero.
			if (m_health <= 0f)
			{
				m_animator.SetTrigger(DEAD_ANIMATION_PARAMETER_HASH);
			}
			else
			{
				m_animator.SetTrigger(HIT_ANIMATION_PARAMETER_HASH);
			}
		}
		
		public void Die()
		{
			Destroy(this.gameObject);
		}
	}
}
