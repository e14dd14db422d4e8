using System;
using FENVEVEX;
using UnityEngine;
using UnityEngine.Events;

namespace SynoRo
{
	/// <summary>
	/// This script is intended to be the base script for a boss-type enemy controller, with multiple weapons and animation sequences that change as the damage is dealt. The functionality for taking damage overrides the one of its superclass, BaseCharacterController.
	/// </summary>
	public class BossController : BaseCharacterController
	{
		// input

		[Serializable]
		public struct DamageLevelTransition
		{
			[Tooltip("Health percentage in the range [0,1] at which the transition should happen.")]
			public float healthPercentage;
			public string animationParameter;
		}

		public string m_healthDefinitionName;
		public DamageLevelTransition[] m_damageLevelTransitions;

		// internal
		private HealthDefinition m_healthDefinition;
		private float m_health;
		private Vector3 m_oldPositionVS;
		private Vector3 m_velocityVS;
		private int m_nextDamageLevelTransition;
		/// <summary>
		/// Static hashes are computed once and shared by all instances.
		/// </summary>
		private static int HIT_ANIMATION_PARAMETER_HASH = Animator.StringToHash("Hit");
		private static int DEAD_ANIMATION_PARAMETER_HASH = Animator.StringToHash("Dead");
		private static int EXPEL_ANIMATION_PARAMETER_HASH = Animator.StringToHash("Expel");

		public HealthDefinition HealthDefinition { get {return m_healthDefinition; } }
		public float Health { get { return m_health; } }
		public Animator Animator { get; private set; }
		public override Vector3 VelocityVS { get { return m_velocityVS; } }
		public UnityEvent Ev_appear { get; protected set; }
		public UnityEvent Ev_die { get; protected set; }
		public FloatEvent Ev_hit { get; protected set; }

		public void InitEvents()
		{
			Ev_appear = new UnityEvent();
			Ev_die = new UnityEvent();
			Ev_hit = new FloatEvent();
		}

		public void Awake()
		{
			Animator = GetComponentInChildren<Animator>();

			// HACK: Move the animation GameObject out of sight. This is really just a quick fix for a positioning bug that manifests if Awake() is called too early in the initialization sequence (when using Z-sorting).
			Animator.transform.localPosition = new Vector3(0f, 10000f);

			m_nextDamageLevelTransition = 0;
			
			// Retrieve the health definition and use it to initialize the health amount.
			m_healthDefinition = HealthDefinitionManager.FindDefinition(SynoRoRoot.Loader.DecorateDefinitionName(m_healthDefinitionName));
			m_health = m_healthDefinition.Health;

			// Iterate through all child Hitables and set the listener for them.
			Hitable[] hitables = GetComponentsInChildren<Hitable>();
			for (int i=0; i<hitables.Length; ++i)
			{
				// Hitables that already have a listener keep it, so nested controllers get their
				// own hits.
				if (hitables[i].Listener == null)
				{
					hitables[i].Listener = this;
				}
			}

			// Iterate through all child ShooterControllers and update them, so they are aware of the safeframe Transform.
			ShooterController[] shooterControllers = GetComponentsInChildren<ShooterController>(true);
			for (int i=0; i<shooterControllers.Length; ++i)
			{
				shooterControllers[i].SafeframeTransform = this.transform;
			}
		}

		public void Start()
		{
			// Set up camera-related things before we make the GameObjects visible with Ev_appear().
			FollowCamera camera = GameController.Instance.Camera;
			m_oldPositionVS = camera.Camera.WorldToViewportPoint(Animator.transform.position);

			// InitEvents must have been called before Start, or this throws.
			Ev_appear.Invoke();
		}

		public void LateUpdate()
		{
			FollowCamera camera = GameController.Instance.Camera;
			Vector3 positionVS = camera.Camera.WorldToViewportPoint(Animator.transform.position);
			// A frame with deltaTime of zero gives an infinite or NaN velocity.
			m_velocityVS = (positionVS - m_oldPositionVS) / Time.deltaTime;
			m_oldPositionVS = positionVS;
		}

		public void Expel()
		{
			Animator.SetTrigger(EXPEL_ANIMATION_PARAMETER_HASH);
		}
		
		public void Die()
		{
			// Destroy takes effect at the end of the frame, so listeners of Ev_die still see the
			// object.
			Destroy(this.gameObject);
			Ev_die.Invoke();
		}

		public void KillLeftTurret()
		{
		}

		public void KillRightTurret()
		{
		}

		public override void OnHitableTookHit(Hitable hitable, float damage)
		{
			// respect the invincibility setting
			float effective_damage = UserSettings.m_enemiesTakeDamage ? damage : 0f;

			// Health is not clamped and can go below zero.
			m_health -= effective_damage;

			// The hit trigger follows the raw damage, so it plays even when invincibility zeroes
			// the effective damage.
			if (damage > 0f && !Mathf.Approximately(damage, 0f))
			{
				Animator.SetTrigger(HIT_ANIMATION_PARAMETER_HASH);
			}

			float normalizedHealthPercentage = m_health / m_healthDefinition.Health;
			Ev_hit.Invoke(normalizedHealthPercentage);

			if (m_nextDamageLevelTransition < m_damageLevelTransitions.Length)
			{
				// The while loop fires every threshold crossed by one hit, e.g. 0.75 then 0.5 for
				// a single drop from 0.8 to 0.4; thresholds must be listed in descending order.
				while (m_nextDamageLevelTransition < m_damageLevelTransitions.Length &&
						normalizedHealthPercentage <= m_damageLevelTransitions[m_nextDamageLevelTransition].healthPercentage)
				{
					Animator.SetTrigger(m_damageLevelTransitions[m_nextDamageLevelTransition].animationParameter);
					m_nextDamageLevelTransition++;
				}
			}

			// Every further hit at zero or below fires Dead again.
			if (m_health <= 0)
			{
				Animator.SetTrigger(DEAD_ANIMATION_PARAMETER_HASH);
			}
		}
	}
}
