using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace SynoRo
{
	/**
	 * An object that can shoot weapons.
	 */
	public class ShooterController : MonoBehaviour
	{
		/**
		 * In which A.I. category should the shooter be placed?
		 * Influencers' shooters should always be Player or Enemies.
		 */
		public enum TargetCategory
		{
			Player,
			Enemies,
		}

		/**
		 * A built-in weapon together with the sprite shown while it's active.
		 */
		[System.Serializable]
		public struct BuiltInWeaponData
		{
			public WeaponController weaponController;
			public SpriteRenderer spriteRenderer;
		}

		/**
		 * Index meaning that no built-in weapon is selected.
		 */
		public const int NO_WEAPON = -1;
		
		[Tooltip("Should it target the player or the enemies?")]
		public TargetCategory m_targetCategory;

		[Tooltip("Built-in weapon it will start with. Set it to -1 to leave all the built-in weapons disabled.")]
		public int m_defaultBuiltInWeapon = NO_WEAPON;
		public BuiltInWeaponData[] m_builtInWeapons;
		public int CurrentBuiltInWeapon { get; private set; }

		[Tooltip("The weapon's spawn point.")]
		public Transform m_weaponSpawnPoint;

		[Tooltip("Is aim enabled? If not, bullets will always travel in the direction set by the bullet spawn point.")]
		public bool m_aimEnabled = true;
		[Tooltip("If we have to predict the target position")]
		public bool predictTargetPos = true;
		
		[Tooltip("Uncheck this if you don't want this weapon to start shooting on activation. You can change this later on in the animation.")]
		public bool m_shootingEnabled = true;

		[Tooltip("When enabled, the Shooter Controller will always aim and shoot at this Fixed Target rather than shooting at the closest target.")]
		public Transform m_fixedTarget;

		[Tooltip("When enabled, the Shooter Controller will always aim and shoot at this Fixed Target rather than shooting at the closest target.")]
		public bool m_fixedTargetEnabled;

		[Header("Animations")]
		public Animator m_animator;
		[Tooltip("Leave this blank if you don't want to trigger the Fire parameter on this animator. Hint: You probably want only enemies and bosses to have something here. Influencers should probably leave this field blank.")]
		public string m_animatorFireParameter;

		public FENVEVEX.BoolEvent TargetAcquiredEvent { get; private set; }
		public FENVEVEX.FloatEvent AimAngleChangedEvent { get; private set; }

		/**
		 * Is there something dangerous nearby, like a player of a lot of enemies?
		 */
		public bool HasNearbyTargets
		{
			get
			{
				return m_nearbyTargetColliders.Count > 0;
			}
		}

		/**
		 * Is this shooter not supposed to obtain targets?
		 */
		public bool IgnoreTargets { get; set; }

		private List<HitableCollider> m_nearbyTargetColliders = new List<HitableCollider>();

		private WeaponController m_weaponController;
		private bool m_weaponControllerIsBuiltIn;

		private int m_animatorFireParameterHash;

		private bool m_previousTargetAcquired;

		private Transform m_safeframeTransform;

		public Transform SafeframeTransform
		{
			set
			{
				m_safeframeTransform = value;
			}
		}

		public ShooterController()
		{
			TargetAcquiredEvent = new FENVEVEX.BoolEvent();
			AimAngleChangedEvent = new FENVEVEX.FloatEvent();
		}

		/**
		 * Set up the shooter prefab.
		 */
		public void Awake()
		{
			// Animator.StringToHash is taken once here, so changing m_animatorFireParameter after
			// Awake has no effect. OnWeaponFired treats a hash of 0 as "no parameter".
			m_animatorFireParameterHash = Animator.StringToHash(m_animatorFireParameter);
			
			int collisionLayer;
			// A shooter aiming at the player lives on the enemy bullets layer and the reverse;
			// SetUpWeapon copies this layer to the weapon's bullets, so it must be set before any
			// weapon is equipped.
			switch (m_targetCategory)
			{
				case TargetCategory.Player:
					collisionLayer = SynoRoRoot.AppSettings.m_enemyBulletsLayer;
					break;
				case TargetCategory.Enemies:
				default:
					collisionLayer = SynoRoRoot.AppSettings.m_playerBulletsLayer;
					break;
			}
			gameObject.layer = collisionLayer;

			// CurrentBuiltInWeapon starts as NO_WEAPON so that
			// ChangeBuiltInWeapon(m_defaultBuiltInWeapon) in Start sees a change and activates the
			// default. A default of -1 makes that call do nothing.
			CurrentBuiltInWeapon = NO_WEAPON;
			for (int i = 0; i < m_builtInWeapons.Length; ++i)
			{
				SetBuiltInWeaponActive(i, false);
			}
			m_previousTargetAcquired = false;
		}

		/**
		 * Set up the shooter prefab once the game is ready.
		 */
		public void Start()
		{
			if (m_targetCategory == TargetCategory.Player)
			{
				Rigidbody2D playerVehicleRigidbody2D = GetComponentInParent<Rigidbody2D>();
				if (playerVehicleRigidbody2D != null)
				{
					// Includes inactive children, so trigger circles that are off at the moment
					// are disabled as well.
					Collider2D[] colliders = playerVehicleRigidbody2D.GetComponentsInChildren<Collider2D>(true);
					foreach(Collider2D collider2D in colliders)
					{
						if (collider2D.isTrigger && collider2D is CircleCollider2D)
						{
							// The player must not detect its own trigger circle :|
							collider2D.enabled = false;
						}
					}
				}
			}

			// A weapon set through ChangeWeapon before Start is kept instead of being replaced by
			// the default built-in one.
			if (m_weaponController == null)
			{
				ChangeBuiltInWeapon(m_defaultBuiltInWeapon);
			}

			if (m_safeframeTransform == null)
			{
				m_safeframeTransform = this.transform;
			}

			// The player's colliders are registered up front, since a collider already overlapping
			// the trigger may never raise OnTriggerEnter2D.
			if (m_targetCategory == TargetCategory.Player)
			{
				Collider2D[] colliders = GameController.Instance.PlayerVehicleController.GetComponentsInChildren<Collider2D>(false);
				foreach(Collider2D collider2D in colliders)
				{
					if (!Physics2D.GetIgnoreLayerCollision(gameObject.layer, collider2D.gameObject.layer))
					{
						Hitable playerHitable = collider2D.GetComponentInParent<Hitable>();
						if (playerHitable != null && !playerHitable.IsInvulnerable && !m_nearbyTargetColliders.Exists(x => x.owningHitable == playerHitable))
						{
							HitableCollider hitableCollider = new HitableCollider();
							hitableCollider.collider = collider2D;
							hitableCollider.owningHitable = playerHitable;
							m_nearbyTargetColliders.Add(hitableCollider);
						}
					}
				}
			}
		}

		/**
		 * Change the weapon controller that's currently controlling the shooter with the given weapon controller object.
		 */
		public void ChangeWeapon(WeaponController weaponPrefab)
		{
			// Only weapons created by ChangeWeapon are destroyed. Built-in ones stay on the prefab
			// and are just switched off.
			if (m_weaponController != null && !m_weaponControllerIsBuiltIn)
			{
				Destroy(m_weaponController.gameObject);
			}
			else
			{
				// Don't destroy built-in weapons ever.
				SetBuiltInWeaponActive(CurrentBuiltInWeapon, false);
				CurrentBuiltInWeapon = NO_WEAPON;
			}

			// A null prefab removes the current weapon and leaves no weapon at all.
			if (weaponPrefab != null)
			{
				m_weaponControllerIsBuiltIn = false;
				m_weaponController = (WeaponController)Instantiate(weaponPrefab, Vector3.zero, Quaternion.identity);
				if (m_weaponController != null)
				{
					m_weaponController.transform.SetParent(m_weaponSpawnPoint, false);
					SetUpWeapon();
				}
			}
		}

		/**
		 * Change the weapon controller that's currently controlling the shooter with one of the shooter' own built-in weapons.
		 */
		public void ChangeBuiltInWeapon(int builtInWeaponIndex)
		{
			// Picking the index that is already current does nothing, so SetUpWeapon does not add
			// a second WeaponFired listener. An out-of-range index leaves no weapon, but it is
			// still stored as current.
			if (builtInWeaponIndex != CurrentBuiltInWeapon)
			{
				SetBuiltInWeaponActive(CurrentBuiltInWeapon, false);
				if (m_weaponController != null && !m_weaponControllerIsBuiltIn)
				{
					Destroy(m_weaponController.gameObject);
				}
				m_weaponController = null;
				m_weaponControllerIsBuiltIn = true;
				
				CurrentBuiltInWeapon = builtInWeaponIndex;

				if (CurrentBuiltInWeapon >= 0 && CurrentBuiltInWeapon < m_builtInWeapons.Length)
				{
					m_weaponController = m_builtInWeapons[CurrentBuiltInWeapon].weaponController;
					if (m_weaponController != null)
					{
						SetBuiltInWeaponActive(CurrentBuiltInWeapon, true);
						SetUpWeapon();
					}
				}
			}
		}

		private void SetBuiltInWeaponActive(int builtInWeaponIndex, bool active)
		{
			if (builtInWeaponIndex >= 0 && builtInWeaponIndex < m_builtInWeapons.Length)
			{
				BuiltInWeaponData data = m_builtInWeapons[builtInWeaponIndex];
				if (data.weaponController != null)
				{
					data.weaponController.gameObject.SetActive(active);
				}
				if (data.spriteRenderer != null)
				{
					data.spriteRenderer.gameObject.SetActive(active);
				}
			}
		}

		/**
		 * Do all the hoo-ha of setting up the current weapon.
		 */
		private void SetUpWeapon()
		{
			m_weaponController.AimType = m_aimEnabled ? (predictTargetPos ? AimType.PredictedTargetPosition : AimType.CurrentTargetPosition) : AimType.None;
			m_weaponController.BulletsLayer = gameObject.layer;
			// Each call adds one more listener. A built-in weapon that is selected again gets
			// another one, and the Fire trigger then fires once per listener.
			m_weaponController.WeaponFiredEvent.AddListener(this.OnWeaponFired);
		}

		/**
		 * Calculate the aim angle according to the closest enemy.
		 */
		public void Update()
		{
			// Try to find a target (player or enemy, depending on my target category)
			bool targetAcquired = false;
			GameObject target = null;

			// Destroyed or disabled colliders never raise OnTriggerExit2D, so they are pruned here
			// before the sort reads them.
			m_nearbyTargetColliders.RemoveAll(a => a.collider == null || !a.collider.isActiveAndEnabled);

			// No targets are taken while this shooter's own safeframe transform is outside the
			// camera safeframe, and the trigger is released.
			if (!IgnoreTargets && GameController.Instance.Camera.IsInSafeframe(m_safeframeTransform.position))
			{
				if (m_fixedTargetEnabled == false)
				{
					if (m_nearbyTargetColliders.Count > 0)
					{
						// Sort the targets so the closest one is the first in the list.
						m_nearbyTargetColliders.Sort((a, b) => 
						{
							float sqrDistanceFromMeToA = ((Vector2)(transform.position - a.owningHitable.transform.position)).sqrMagnitude;
							float sqrDistanceFromMeToB = ((Vector2)(transform.position - b.owningHitable.transform.position)).sqrMagnitude;
							return sqrDistanceFromMeToA.CompareTo(sqrDistanceFromMeToB);
						});

						// Find the first target that's reachable by the player and that's in the safeframe rectangle.
						for (int i = 0; i < m_nearbyTargetColliders.Count; ++i)
						{
							target = m_nearbyTargetColliders[i].owningHitable.gameObject;
							// If no entry is in the safeframe, target keeps the last one, but
							// targetAcquired stays false and nothing uses it.
							bool isInSafeframe = GameController.Instance.Camera.IsInSafeframe(target.transform.position);
							if (isInSafeframe)
							{
								targetAcquired = true;
								break;
							}
						}
					}
				}
				else if (m_fixedTarget != null)
				{
					target = m_fixedTarget.gameObject;
					targetAcquired = true;
				}
			}

			// If a target has been found...
			if (targetAcquired)
			{
				// Set the aim angle to be that of the closest enemy.
				AimAt(target);
				
				if (m_weaponController != null)
				{
					m_weaponController.IsTriggerPulled = m_shootingEnabled;
					m_weaponController.Target = target;
				}
				// TargetAcquiredEvent fires only when the state changes, not every frame.
				if (targetAcquired != m_previousTargetAcquired)
				{
					TargetAcquiredEvent.Invoke(true);
				}
			}
			else
			{
				if (m_weaponController != null)
				{
					m_weaponController.IsTriggerPulled = false;
					m_weaponController.Target = null;
				}
				if (targetAcquired != m_previousTargetAcquired)
				{
					TargetAcquiredEvent.Invoke(false);
				}
			}
			m_previousTargetAcquired = targetAcquired;
		}

		/**
		 * Calculate the angle between the two objects and set the weapon's aim angle.
		 */
		private float AimAt(GameObject target)
		{
			// Calculate the aim angle in degrees.
			float aimAngle;

			Vector3 myPosition = this.transform.position;
			Vector3 targetPosition = target.transform.position;
			Vector3 deltaPosition = targetPosition - myPosition;

			// The angle is in degrees, measured from up and going counter-clockwise. For example,
			// a target straight left gives 90, straight down gives 180, and straight right gives
			// 270.
			aimAngle = Vector3.Angle(Vector3.up, deltaPosition);

			// Vector3.Angle never exceeds 180 degrees, so fix the angle if the target is on the right side.
			if (Vector3.Angle(Vector3.left, deltaPosition) > 90)
			{
				// If we're above the 180 degree mark
				aimAngle = 360 - aimAngle;
			}

			AimAngleChangedEvent.Invoke(aimAngle);

			return aimAngle;
		}

		public void OnWeaponFired()
		{
			if (m_animator != null && m_animatorFireParameterHash != 0)
			{
				m_animator.SetTrigger(m_animatorFireParameterHash);
			}
		}

		public void OnTriggerEnter2D(Collider2D otherCollider)
		{
			Hitable otherHitable = otherCollider.GetComponentInParent<Hitable>();
			if (otherHitable != null && !otherHitable.IsInvulnerable && !m_nearbyTargetColliders.Exists(x => x.collider == otherCollider))
			{
				HitableCollider hitableCollider = new HitableCollider();
				hitableCollider.collider = otherCollider;
				hitableCollider.owningHitable = otherHitable;
				m_nearbyTargetColliders.Add(hitableCollider);
			}
		}

		public void OnTriggerExit2D(Collider2D otherCollider)
		{
			// This removes only the entry for that collider. Other colliders of the same Hitable
			// stay in the list.
			m_nearbyTargetColliders.RemoveAll(x => x.collider == otherCollider);
		}

		/// <summary>
		/// Keeps both the collider, used for removal and pruning, and the owning Hitable, used for
		/// position and the target object.
		/// </summary>
		private struct HitableCollider
		{
			public Collider2D collider;
			public Hitable owningHitable;
		}
	}
}
