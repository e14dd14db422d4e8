/*
 * Fires bullets from a spawn transform at the weapon's current target in LateUpdate, while the
 * trigger is pulled and a cooldown has run out. Start resolves the bullet definition by name,
 * passing the name through the loader's decoration for bullets not on the player bullet layer.
 * Each shot takes a direction from the aim type, adds optional random spread and spawns one or
 * three bullets. It then restarts the cooldown from the weapon definition, fires the animator
 * trigger, plays one-shot audio and raises the fired event. Looping fire audio is instead started
 * and stopped on trigger edges, using the previous frame's trigger state saved at the end of
 * LateUpdate.
 */
using UnityEngine;
using FENVEVEX;

namespace SynoRo
{
    /// <summary>
    /// Simple gun shooting class.
    /// </summary>
    public class GunController : WeaponController
    {
        [Tooltip("Location at which bullets will be spawned.")]
        public Transform m_bulletSpawn;

        [Tooltip("The bullet prefab.")]
        public BulletController m_bulletPrefab;

        [Tooltip("It determines all of the bullet's properties.")]
        public string m_bulletDefinitionName;

        public string m_animatorFireParameter;

        [Tooltip("Audio Source used to play the Fire sound effect.")]
        public AudioSource m_fireAudioSource;

        /// <summary>
        /// Stays 0 when there is no animator at Awake, which also turns off the fire trigger in
        /// ShootAt.
        /// </summary>
        int m_animatorFireParameterHash = 0;

        /// <summary>
        /// Seconds left until the next shot, where 0 means ready; set from delayBetweenShots after
        /// each shot and counted down in LateUpdate.
        /// </summary>
        float m_cooldownTimer = 0f;

        /// <summary>
        /// Trigger state from the previous LateUpdate, compared with the current one to find press
        /// and release edges for looping audio.
        /// </summary>
        bool m_wasTriggerPulled = false;

        /// <summary>
        /// Resolved in Start; ShootAt reads its Speed and Gravity and SpawnBullet hands it to every
        /// bullet, so it must be set before the first shot.
        /// </summary>
        BulletDefinition m_bulletDefinition;


        public override void Awake()
        {
            base.Awake();

            if (m_animator != null)
            {
                m_animatorFireParameterHash = Animator.StringToHash(m_animatorFireParameter);
            }
        }


        public override void Start()
        {
            base.Start();

            // Bullets on the player bullet layer use the configured name unchanged; any other
            // layer looks up the name returned by DecorateDefinitionName.
            bool okPlayerBulletLayer = (BulletsLayer == SynoRoRoot.AppSettings.m_playerBulletsLayer);
            string bulletDefinitionName = okPlayerBulletLayer ? m_bulletDefinitionName : SynoRoRoot.Loader.DecorateDefinitionName(m_bulletDefinitionName);
            m_bulletDefinition = BulletDefinitionManager.FindDefinition(bulletDefinitionName);
        }


        public void LateUpdate()
        {
            // Counts down by frame time and clamps at 0. For example, 0.05 s left with a 0.1 s
            // frame gives 0 rather than -0.05, so a long frame never carries time over toward the
            // next shot.
            m_cooldownTimer = Mathf.Max(m_cooldownTimer - Time.deltaTime, 0.0f);

            // Runs before m_wasTriggerPulled is updated below, so it still sees last frame's
            // trigger state.
            ProcessAudio();

            // Fires at most once per frame. Without a target nothing fires and the timer stays at
            // 0, so a shot goes out on the first frame a target appears.
            if (IsTriggerPulled && Target != null && m_cooldownTimer <= 0.0f)
            {
                ShootAt(Target);
            }

            // Stored last so the next frame's ProcessAudio compares against this frame.
            m_wasTriggerPulled = IsTriggerPulled;
        }

        /// <summary>
        /// Lets the next LateUpdate fire at once if the trigger is pulled and a target exists.
        /// </summary>
        public void ResetWeaponCooldown()
        {
            m_cooldownTimer = 0.0f;
        }

        /// <summary>
        /// Spawns a single bullet.
        /// </summary>
        BulletController SpawnBullet(Vector3 worldDirection, GameObject target)
        {
            // Spawned at the spawn transform's position and rotation; the travel direction is set
            // separately through WorldDirection.
            BulletController bullet = Instantiate(m_bulletPrefab, m_bulletSpawn.position, m_bulletSpawn.rotation);
            bullet.BulletDefinition = m_bulletDefinition;
            bullet.gameObject.layer = BulletsLayer;
            bullet.WorldDirection = worldDirection;
            bullet.Target = target;
            return bullet;
        }


        /// <summary>
        /// Spawns all of the bullets and assigns each one its velocity.
        /// </summary>
        void ShootAt(GameObject target)
        {
            FollowCamera camera = GameController.Instance.Camera;

            // The aim point is the renderer's bounds centre when the target has a renderer and,
            // for a SpriteRenderer, an assigned sprite; otherwise it is the transform position.
            // Only the predicted-aim case reads this viewport value.
            Renderer renderer = target.GetComponent<Renderer>();
            SpriteRenderer sprite = renderer as SpriteRenderer;
            bool okRenderer = renderer != null && (sprite == null || sprite.sprite != null);
            Vector3 targetPositionVS = camera.Camera.WorldToViewportPoint(okRenderer ? renderer.bounds.center : target.transform.position);

            Vector3 worldDirection;

            switch (this.AimType)
            {
                case AimType.None:
                    // Straight along the spawn point's local +X axis, ignoring where the target
                    // is.
                    worldDirection = m_bulletSpawn.TransformDirection(Vector3.right);
                    break;

                case AimType.CurrentTargetPosition:
                    // Not normalised, so its length is the distance to the target; this case aims
                    // at the transform position, not the renderer centre.
                    worldDirection = (target.transform.position - m_bulletSpawn.position);
                    break;

                case AimType.PredictedTargetPosition:
                    BaseCharacterController targetCharacter = target.GetComponentInParent<BaseCharacterController>();
                    // Targets without a BaseCharacterController in their parents are treated as
                    // stationary.
                    Vector3 targetVelocityVS = targetCharacter != null ? targetCharacter.VelocityVS : Vector3.zero;
                    Vector3 turretPositionVS = camera.Camera.WorldToViewportPoint(m_bulletSpawn.position);
                    // Bullet speed in viewport units: the projected length of a horizontal world
                    // segment of length Speed at the target's depth. This puts speed in the same
                    // units as the viewport positions and velocity.
                    float bulletSpeedVS = (
                        camera.Camera.WorldToViewportPoint(new Vector3(m_bulletDefinition.Speed, 0.0f, target.transform.position.z))
                        - camera.Camera.WorldToViewportPoint(new Vector3(0.0f, 0.0f, target.transform.position.z))
                        ).magnitude;
                    Vector3 predictedAimPositionVS;
                    // Gravity is negated before it is passed in; the predicted point comes back in
                    // viewport space.
                    PredictiveAim(turretPositionVS, bulletSpeedVS, targetPositionVS, targetVelocityVS, -m_bulletDefinition.Gravity, out predictedAimPositionVS);
                    Vector3 predictedAimPositionWS = camera.Camera.ViewportToWorldPoint(new Vector3(predictedAimPositionVS.x, predictedAimPositionVS.y, turretPositionVS.z));
                    Vector3 viewportOriginWS = camera.Camera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, turretPositionVS.z));
                    // Both points are converted back at the turret's depth. The direction is the
                    // world offset of the predicted point from the viewport's bottom-left corner
                    // at that depth.
                    worldDirection = predictedAimPositionWS - viewportOriginWS;
                    break;

                default:
                    // Unknown aim types log an error and still shoot along world +X.
                    worldDirection = Vector3.right;
                    Log.Error("Unhandled case.");
                    break;
            }

            if (WeaponDefinition.m_gun.randomAngle)
            {
                // Uniform angle within plus or minus half the dispersion about the Z axis; for
                // example, a 10 degree dispersion gives -5 to 5.
                float angle = UnityEngine.Random.Range(-WeaponDefinition.m_gun.bulletsDispersionAngle * 0.5f, WeaponDefinition.m_gun.bulletsDispersionAngle * 0.5f);
                Quaternion k = Quaternion.AngleAxis(angle, Vector3.forward);
                worldDirection = k * worldDirection;
            }

            SpawnBullet(worldDirection, target);

            // Adds two bullets rotated a full dispersion angle to either side of the possibly
            // randomised centre direction. For example, 10 degrees gives centre, +10 and -10, all
            // with the same target.
            if (WeaponDefinition.m_gun.bulletsPerShot == BulletsPerShot.ThreeBullets)
            {
                Quaternion q = Quaternion.AngleAxis(WeaponDefinition.m_gun.bulletsDispersionAngle, Vector3.forward);
                SpawnBullet(q * worldDirection, target);
                SpawnBullet(Quaternion.Inverse(q) * worldDirection, target);
            }

            // Set once after all bullets spawn, so a three-bullet shot costs the same single delay
            // as one bullet.
            m_cooldownTimer = WeaponDefinition.m_gun.delayBetweenShots;

            // Skipped when there is no animator or the hash was never computed.
            if (m_animator != null && m_animatorFireParameterHash != 0)
            {
                m_animator.SetTrigger(m_animatorFireParameterHash);
            }

            // Only non-looping sounds play per shot; looping sounds are driven by ProcessAudio
            // instead.
            if (m_fireAudioSource != null && !m_fireAudioSource.loop)
            {
                m_fireAudioSource.Play();
            }
            WeaponFiredEvent.Invoke();
        }


        void ProcessAudio()
        {
            // Needs a clip with looping on. Playback starts on the frame the trigger is pressed
            // and stops on the frame it is released; held or idle frames change nothing. Because
            // it follows the trigger, it keeps playing through cooldowns and frames without a
            // target.
            if (m_fireAudioSource != null && m_fireAudioSource.clip != null && m_fireAudioSource.loop)
            {
                if (IsTriggerPulled && !m_wasTriggerPulled)
                {
                    m_fireAudioSource.Play();
                }
                else if (!IsTriggerPulled && m_wasTriggerPulled)
                {
                    m_fireAudioSource.Stop();
                }
            }
        }
    }
}
