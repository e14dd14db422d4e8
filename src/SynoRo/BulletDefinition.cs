/*
 * Describes one projectile type as a ScriptableObject: a Type selector plus two parameter groups,
 * one for the standard bullets (linear, parabolic, homing) and one for laser beams. Defaults come
 * from the field initializers. InitializeFromJSon sets the asset name and overwrites only the
 * group that matches the parsed type, so the other group keeps its defaults. Speed and Gravity
 * read the selected type's values, so callers need not switch on the type themselves.
 */
using UnityEngine;
using FENVEVEX;

namespace SynoRo
{
	public class BulletDefinition : ScriptableObject
	{
		public Type bulletType;
		/// <summary>
		/// Defaults that stay in place until InitializeFromJSon replaces them; blockedByShieldsOnly
		/// is not listed, so it starts false.
		/// </summary>
		public StandardBullet standardBullet = new StandardBullet()
		{
			maxRange = 5.0f,
			damageDealt = 1.0f,
			initialPauseDuration = 0.0f,
			enableExplosion = EnableExplosionOptions.Never,
			explosionRadius = 1.0f,
			explosionDamage = 1f,
			linearMotionBullet = new StandardBullet.LinearMotionBullet()
			{
				speed = 1.0f
			},
			parabollicMotionBullet = new StandardBullet.ParabollicMotionBullet()
			{
				duration = 1.0f,
				gravity = -9.8f
			},
			homingBullet = new StandardBullet.HomingBullet()
			{
				speed = 1.0f,
				angularSpeed = 180.0f
			}
		};

		/// <summary>
		/// Laser defaults, read from JSON only when the parsed type is LaserBeam.
		/// </summary>
		public LaserBeam laserBeam = new LaserBeam()
		{
			length = 50f,
			damageDealt = 1.0f,
		};

		/// <summary>
		/// Unknown type values fall through the switch and report 0.
		/// </summary>
		public float Speed
		{

			get
			{
				switch ( bulletType )
				{
				case Type.LinearMotionBullet:
					return standardBullet.linearMotionBullet.speed;
				case Type.ParabollicMotionBullet:
					// Parabolic bullets have no speed field, so a speed is derived as 50 divided
					// by the flight duration: a duration of 2 gives 25. A duration of 0 gives
					// float infinity rather than an exception.
					return 50.0f / standardBullet.parabollicMotionBullet.duration;
				case Type.HomingBullet:
					return standardBullet.homingBullet.speed;
				case Type.LaserBeam:
					return 30000.0f;
				}

				return 0;
			}
		}

		/// <summary>
		/// Only parabolic bullets carry gravity; every other type, including any unlisted value,
		/// reports 0.
		/// </summary>
		public float Gravity
		{
			get
			{
				switch ( bulletType )
				{
				case Type.LinearMotionBullet:
					return 0;
				case Type.ParabollicMotionBullet:
					return standardBullet.parabollicMotionBullet.gravity;
				case Type.HomingBullet:
					return 0;
				case Type.LaserBeam:
					return 0;
				}

				return 0;
			}
		}

		/// <summary>
		/// The "ID" value becomes the asset name, which BulletDefinitionManager uses as the
		/// dictionary key. "BulletType" and "EnableExplosion" must match enum member names exactly,
		/// because Enum.Parse throws otherwise.
		/// </summary>
		public void InitializeFromJSon( JSonObject json )
		{
			name = json.GetString("ID");
			bulletType = (Type) System.Enum.Parse(typeof(Type), json.GetString("BulletType"));

			// The three standard types share the common fields read here; any other type, which
			// with the shown enum means only LaserBeam, takes the else branch.
			if ( bulletType == Type.LinearMotionBullet || bulletType == Type.ParabollicMotionBullet || bulletType == Type.HomingBullet )
			{
				standardBullet.maxRange = json.GetFloat("MaxRange");
				standardBullet.damageDealt = json.GetFloat("DamageDealt");
				standardBullet.blockedByShieldsOnly = json.GetBool("BlockedByShieldsOnly");
				standardBullet.initialPauseDuration = json.GetFloat("InitialPauseDuration");
				standardBullet.enableExplosion = (EnableExplosionOptions)System.Enum.Parse(typeof(EnableExplosionOptions), json.GetString("EnableExplosion"));
				standardBullet.explosionRadius = json.GetFloat("ExplosionRadius");
				standardBullet.explosionDamage = json.GetFloat("ExplosionDamage");
				// Only the motion sub-struct for the parsed type is read; the other two keep their
				// initializer defaults.
				switch ( bulletType )
				{
				case Type.LinearMotionBullet:
					standardBullet.linearMotionBullet.speed = json.GetFloat("Speed");
					break;
				case Type.ParabollicMotionBullet:
					standardBullet.parabollicMotionBullet.duration = json.GetFloat("Duration");
					standardBullet.parabollicMotionBullet.gravity = json.GetFloat("Gravity");
					break;
				case Type.HomingBullet:
					standardBullet.homingBullet.speed = json.GetFloat("Speed");
					standardBullet.homingBullet.angularSpeed = json.GetFloat("AngularSpeed");
					break;
				}
			}
			else
			{
				laserBeam.length = json.GetFloat("Length");
				laserBeam.damageDealt = json.GetFloat("DamageDealt");
			}
		}

		#region Structures

		[System.Serializable]
		public struct StandardBullet
		{
			[Tooltip("The bullet self-destroys when it reaches its maximum range.")]
			public float maxRange;

			[Tooltip("How much damage the bullet deals when it hits a target.")]
			public float damageDealt;

			[Tooltip("If enabled, the bullet will go through damageable enemies. Only a shield will stop it.")]
			public bool blockedByShieldsOnly;

			[Tooltip("If > 0, the bullet will not move for the given seconds right after being spawned.")]
			public float initialPauseDuration;

			[Tooltip("Does the bullet explode? Options are: never, only when it hits something or always (i.e. both when it hits something and when it reaches its maximum range).")]
			public EnableExplosionOptions enableExplosion;

			public float explosionRadius;

			public float explosionDamage;

			public LinearMotionBullet linearMotionBullet;

			public ParabollicMotionBullet parabollicMotionBullet;

			public HomingBullet homingBullet;

			[System.Serializable]
			public struct HomingBullet
			{
				[Tooltip("In world units per second.")]
				public float speed;
				[Tooltip("In degrees per second.")]
				public float angularSpeed;
			}

			[System.Serializable]
			public struct LinearMotionBullet
			{
				[Tooltip("In world units per second.")]
				public float speed;
			}

			[System.Serializable]
			public struct ParabollicMotionBullet
			{
				[Tooltip("")]
				public float duration;

				[Tooltip("The higher the gravity the more curved the parabolic motion will be. Use a positive gravity to arc the bullet path downward.")]
				public float gravity;
			}
		};

		[System.Serializable]
		public struct LaserBeam
		{
			[Tooltip("The beam's length.")]
			public float length;

			[Tooltip("How much damage the laser beam deals when it hits a target.")]
			public float damageDealt;

		};

		/// <summary>
		/// These member names are also the strings accepted for "BulletType" in JSON.
		/// </summary>
		public enum Type
		{
			LinearMotionBullet,
			ParabollicMotionBullet,
			HomingBullet,
			LaserBeam
		}

		#endregion

	}
}
