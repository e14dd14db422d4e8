/*
 * Drives a vehicle passenger's visuals and ragdoll. Awake caches the animators, the shooter and
 * the arm joints, and holds the ragdoll inert. The shooter's target event then switches the arm
 * between the aiming animation and procedural joint physics. Skins come from the outfit's
 * per-damage-level array through a priority gate. Eject detaches the passenger and turns it into a
 * physics body carrying the vehicle's velocity plus an impulse.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SynoRo
{
    public class PassengerController : MonoBehaviour
    {
        [Tooltip("The root GameObject that contains all of the visual stuff.")]
        public GameObject m_visualsRoot;

        [Tooltip("For the aiming animation and the shooter controller. Usually in the shoulder.")]
        public GameObject m_aimingGameObject;

        [Tooltip("Procedural animation. Usually in the shoulder joint.")]
        public RotatingWeightAnimation m_aimingJoint;

        /// <summary>
        /// Awake fills this from m_aimingJoint. GetComponentsInChildren also returns components on
        /// the joint's own object, so m_aimingJoint can appear here too.
        /// </summary>
        private RotatingWeightAnimation[] m_physicalJoints;

        private Animator m_animator;
        private Animator m_aimingAnimator;
        /// <summary>
        /// ChangeSkin ignores any request below this priority. After a skin is set with priority 2,
        /// the damage and outfit skins, which pass 0, no longer replace it.
        /// </summary>
        private int m_skinPriority = 0;
        private bool m_bAiming;

        public ShooterController ShooterController { get; private set; }

        private Rigidbody2D m_ragdollRigidBody;
        private Collider2D[] m_ragdollColliders;

        private Outfit m_outfit;
        public Outfit Outfit
        {
            get { return m_outfit; }
            set
            {
                m_outfit = value;
                // Index 0 is the undamaged skin. A null outfit applies a null controller, subject
                // to the same priority gate.
                var newSkin = m_outfit != null ? m_outfit.m_skinPerDamageLevel[0] : null;
                ChangeSkin(newSkin);
            }
        }

        void Awake()
        {
            m_animator = m_visualsRoot.GetComponent<Animator>();
            if (m_aimingGameObject != null)
            {
                m_aimingAnimator = m_aimingGameObject.GetComponent<Animator>();
                ShooterController = m_aimingGameObject.GetComponent<ShooterController>();
                m_physicalJoints = m_aimingJoint.GetComponentsInChildren<RotatingWeightAnimation>();
            }
            m_ragdollRigidBody = GetComponent<Rigidbody2D>();
            m_ragdollColliders = GetComponents<Collider2D>();

            // The ragdoll starts kinematic with its colliders off so it rides with its parent;
            // Eject reverses both.
            m_ragdollRigidBody.isKinematic = true;
            foreach(var collider in m_ragdollColliders)
            {
                collider.enabled = false;
            }
        }

        public void Start()
        {
            if (ShooterController != null)
            {
                ShooterController.TargetAcquiredEvent.AddListener(OnShooterControllerTargetAcquired);
            }
        }

        public void ChangeSkin(AnimatorOverrideController skin, int priority = 0)
        {
            if (priority >= m_skinPriority)
            {
                m_animator.runtimeAnimatorController = skin;
                m_skinPriority = priority;
            }
        }

        public void ChangeDamageSkin(int damageLevel)
        {
            // The level is shifted by one because index 0 is the base skin. With three skins,
            // levels 0 and 1 apply indices 1 and 2, and level 2 gives 3 and is skipped. Null
            // entries leave the current skin in place.
            ++damageLevel;
            if (m_outfit != null && damageLevel <= m_outfit.m_skinPerDamageLevel.Length - 1)
            {
                var newSkin = m_outfit.m_skinPerDamageLevel[damageLevel];
                if(newSkin != null)
                {
                    ChangeSkin(newSkin);
                }
            }
        }

        public void EnableAimingAnimations(bool bEnable)
        {
            // Returning early keeps repeated calls, such as each OnDebugWindow call, from firing
            // the same trigger again.
            if (bEnable == m_bAiming)
            {
                return;
            }
            m_bAiming = bEnable;

            if (m_bAiming)
            {
                m_aimingAnimator.SetTrigger("Start Aiming");
            }
            else
            {
                m_aimingAnimator.SetTrigger("Stop Aiming");
            }

            // The procedural joints are off while the aiming animation drives the arm, and back on
            // when it stops.
            EnableArmPhysics(!bEnable);
        }

        private void EnableArmPhysics(bool bEnable)
        {
            m_aimingJoint.enabled = bEnable;
            for (int i = 0; i < m_physicalJoints.Length; i++)
            {
                m_physicalJoints[i].enabled = bEnable;
            }
        }

        private void OnShooterControllerTargetAcquired(bool targetAcquired)
        {
            EnableAimingAnimations(targetAcquired);
        }

        [System.Serializable]
        public struct Ejection
        {
            [Tooltip("How fast should the passenger be ejected.")]
            public Vector2 impulse;

            [Tooltip("Where in the passenger's local space should the ejection impulse be applied.")]
            public Vector2 impulseOffset;
        }

        public Ejection m_ejection;

        public void Eject()
        {
            // This runs before SetParent(null) below, because after detaching, the vehicle is no
            // longer a parent and could not be found.
            var vehicle = GetComponentInParent<VehicleController>();

            // Disable animations
            if (m_aimingAnimator != null)
            {
                EnableAimingAnimations(false);
            }
            if (ShooterController != null)
            {
                ShooterController.m_shootingEnabled = false;
            }

            // Detach from parent
            transform.SetParent(null, true /* Keep changed values (worldSpacePotition and worldSpaceRotation changes */);

            // Enable ragdoll physics
            m_ragdollRigidBody.isKinematic = false;
            // The body leaves with the vehicle's motion, and the impulse below is added on top.
            // GetRelativePoint turns impulseOffset from local to world space, so an offset away
            // from the center of mass also spins the body.
            m_ragdollRigidBody.velocity = vehicle.VehiclePhysics.WorldVelocity;
            foreach (var collider in m_ragdollColliders)
            {
                collider.enabled = true;
            }

            // Add push FX
            m_ragdollRigidBody.AddForceAtPosition(m_ejection.impulse, m_ragdollRigidBody.GetRelativePoint(m_ejection.impulseOffset), ForceMode2D.Impulse);
        }

        private void OnDebugWindow()
        {
            if (m_aimingAnimator != null)
            {
                EnableAimingAnimations(GUILayout.Toggle(m_bAiming, "Aim"));
            }
        }
    }
}
