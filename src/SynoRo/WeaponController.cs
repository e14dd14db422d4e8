using UnityEngine;
using UnityEngine.Events;

namespace SynoRo
{
    /// <summary>
    /// Base of the weapons a ShooterController holds. The shooter sets the aim, the bullets layer,
    /// the trigger and the target; the weapon fires on its own and raises WeaponFiredEvent.
    /// </summary>
    public abstract class WeaponController : MonoBehaviour
    {
        [Tooltip("It determines the weapon's fire rate and bullet spread.")]
        public string m_weaponDefinitionName;

        protected Animator m_animator;

        public int BulletsLayer { get; set; }

        public bool IsTriggerPulled { get; set; }

        public GameObject Target { get; set; }

        public AimType AimType { get; set; }

        public UnityEvent WeaponFiredEvent { get; private set; }

        public WeaponDefinition WeaponDefinition { get; private set; }

        public WeaponController()
        {
            WeaponFiredEvent = new UnityEvent();
        }


        public virtual void Awake()
        {
            m_animator = GetComponent<Animator>();
        }


        public virtual void Start()
        {
            // Resolved as GunController resolves its bullets: player weapons use the name as
            // written, any other layer the name decorated for the current level.
            bool okPlayerBulletLayer = (BulletsLayer == SynoRoRoot.AppSettings.m_playerBulletsLayer);
            string weaponDefinitionName = okPlayerBulletLayer ? m_weaponDefinitionName : SynoRoRoot.Loader.DecorateDefinitionName(m_weaponDefinitionName);
            WeaponDefinition = WeaponDefinitionManager.FindDefinition(weaponDefinitionName);
        }


        /// <summary>
        /// Finds the launch velocity of the given speed that takes a shot from the muzzle to the
        /// target moving at a constant velocity, with the shot pulled down along -y by gravity (a
        /// positive value). The earliest meeting time is used. With no solution it returns false
        /// and gives the velocity straight at the target's current position.
        /// </summary>
        protected static bool PredictiveAim(Vector3 muzzle, float speed, Vector3 target, Vector3 targetVelocity, float gravity, out Vector3 result)
        {
            Vector3 toTarget = target - muzzle;
            result = toTarget.normalized * speed;

            // The shot meets the target at time t when the offset below has length speed * t.
            // Before the first meeting the offset is longer, so the time is found by stepping
            // forward until it is not, then halving the last step.
            float step = toTarget.magnitude / speed / 8.0f;
            float before = 0.0f;
            for (int i = 1; i <= 512; ++i)
            {
                float t = step * i;
                if (!IsBeyondReach(toTarget, targetVelocity, gravity, speed, t))
                {
                    for (int j = 0; j < 24; ++j)
                    {
                        float middle = (before + t) * 0.5f;
                        if (IsBeyondReach(toTarget, targetVelocity, gravity, speed, middle))
                        {
                            before = middle;
                        }
                        else
                        {
                            t = middle;
                        }
                    }
                    result = ShotOffset(toTarget, targetVelocity, gravity, t) / t;
                    return true;
                }
                before = t;
            }
            return false;
        }

        /// <summary>
        /// Where the shot must be aimed, relative to the muzzle and ignoring gravity, to meet the
        /// target at time t: the target's position then, raised by the drop of the shot.
        /// </summary>
        static Vector3 ShotOffset(Vector3 toTarget, Vector3 targetVelocity, float gravity, float t)
        {
            return toTarget + targetVelocity * t + Vector3.up * (0.5f * gravity * t * t);
        }

        static bool IsBeyondReach(Vector3 toTarget, Vector3 targetVelocity, float gravity, float speed, float t)
        {
            return ShotOffset(toTarget, targetVelocity, gravity, t).sqrMagnitude > speed * speed * t * t;
        }
    }
}
