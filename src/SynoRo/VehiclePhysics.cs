/*
 * Simulates a 2D vehicle on its Rigidbody2D each fixed step, driven by the VehiclePhysicsInput it
 * is given. It keeps grounded timers per wheel group, applies engine, handbrake and auto-brake
 * torque to the wheel bodies, adds tilt torque and turbo force to the chassis, and caps the speed.
 * A landing state machine watches how the wheel groups touch down after a long jump. On a good
 * landing it redirects and boosts the velocity, raises the speed cap and advances a combo, while
 * flip counting turns chassis rotation into front and back flip events. Awake caches components,
 * Start pairs each wheel with its joint, and FixedUpdate runs the steps in a fixed order, sharing
 * the grounded timers and the body-contact list kept by the collision callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace SynoRo
{
    /// <summary>
    /// Needs a Rigidbody2D and a VehicleController on the same GameObject, plus one WheelJoint2D
    /// per wheel whose connected body sits on that wheel's GameObject; Awake and Start look these
    /// up and use them straight away.
    /// </summary>
    public class VehiclePhysics : MonoBehaviour
    {
        /// <summary>
        /// Inspector setup for one wheel. SetUpWheels copies the suspension angle and damping ratio
        /// into the WheelJoint2D connected to this wheel's GameObject, and Awake points the wheel
        /// controller back at this vehicle.
        /// </summary>
        [System.Serializable]
        public struct WheelSetup
        {
            public WheelController wheelController;
            [Tooltip("Suspension angle, in degrees.")]
            public float suspensionAngle;
            public float suspensionDampingRatio;
        }

        /// <summary>
        /// Settings for ProcessTiltControl, which adds chassis torque from the accelerate and brake
        /// inputs. torqueWhenBothWheelsGrounded is also read by ProcessTurbo, which adds it on
        /// every step the turbo pushes with both wheel groups on the ground.
        /// </summary>
        [System.Serializable]
        public struct TiltControl
        {
            [Tooltip("This controls the angular acceleration of the tilt control.")]
            public float torque;
            [Tooltip("Tilt control torque when both wheels are grounded. Set it to 0 to disable tilt control when grounded.")]
            public float torqueWhenBothWheelsGrounded;
            /// <summary>
            /// Compared against Rigidbody2D.angularVelocity, which Unity reports in degrees per
            /// second; torque in a direction is withheld once the chassis already spins that fast
            /// that way.
            /// </summary>
            [Tooltip("In degrees per second.")]
            public float maxAngularSpeed;
            /// <summary>
            /// Measured against m_inMidAirTimer, which goes back to zero on every step the vehicle
            /// is Grounded.
            /// </summary>
            [Tooltip("When does the tilt control get activated once the vehicle is in mid-air, in seconds.")]
            public float activationDelay;
        }

        /// <summary>
        /// Thresholds for the landing state machine in ProcessLandingDetection and for the boost
        /// given in OnPotentiallyGoodLandingDetected.
        /// </summary>
        [System.Serializable]
        public struct GoodLandingDetection
        {
            /// <summary>
            /// Counted by the landing state machine's own timer from the step Grounded turns false;
            /// a landing before it elapses sends the machine back to Grounded without any check.
            /// </summary>
            [Tooltip("Minimum time of mid-air time required for the vehicle to be considered to be in a long jump. This allows us to filter out small jumps due to bumps on the ground.")]
            public float minRequiredMidAirTime;
            /// <summary>
            /// Compared with the time from the first wheel group touching down to the second; both
            /// groups landing on the same step skip this test.
            /// </summary>
            [Tooltip("A landing is considered to be good when the time elapsed between a front wheel and a rear wheel touching the ground is within this value.")]
            public float maxTimeBetweenWheelsTouchDown;
            /// <summary>
            /// Half-width of the window around the chassis angle recorded at first touchdown, e.g.
            /// 5 accepts a second-touchdown angle within 5 degrees either way.
            /// </summary>
            [Tooltip("Maximum difference of the angle at which the vehicle was when the first wheel touched down and the second wheel touched down.")]
            public float maxAngleDiff;
            /// <summary>
            /// comboTimer grows every fixed step and is zeroed on each boosted landing; once it
            /// exceeds this value, the next good landing starts again at the first combo level.
            /// </summary>
            [Tooltip("Two consecutive good landings that occur within this time interval are considered to be a combo.")]
            public float comboTimeOut;
            /// <summary>
            /// Indexed by comboIndex, which wraps with modulo Length, so the levels repeat in
            /// order; an empty array turns the landing boost off entirely.
            /// </summary>
            public ComboLevel[] comboLevels;
            /// <summary>
            /// Multiplies the perpendicular (-d.y, d.x) of the rear-to-front landing direction d.
            /// For d = (1, 0) that perpendicular is (0, 1), so a factor of -2 adds (0, -2) to the
            /// new velocity.
            /// </summary>
            [Tooltip("Factor applied to the normal of a landing, intended to be a negative factor to adhere the vehicle to the ground")]
            public float downVelocityFactor;
            /// <summary>
            /// Assigned to the chassis angular velocity, replacing it rather than adding to it, in
            /// degrees per second as Rigidbody2D uses.
            /// </summary>
            [Tooltip("Angular velocity applied when good landing, to give a realistic boost effect")]
            public float angularVelocityFactor;

            [System.Serializable]
            public struct ComboLevel
            {
                [Tooltip("Boost that the vehicle gets. Given as an increase in speed (in world units per second).")]
                public float boost;
                /// <summary>
                /// Instantiated at the GoodLanding point of interest when this level is used; null
                /// skips the effect.
                /// </summary>
                public ParticleSystem haloParticles;
            }
        }

        [System.Serializable]
        public struct SkiddingEffects
        {
            [Tooltip("Relative speed between the tire and the vehicle at which the effects will be visible/audible at their lower settings.")]
            public float m_minRelativeSpeed;
            [Tooltip("Relative speed between the tire and the vehicle at which the effects will be visible/audible at their highest settings.")]
            public float m_maxRelativeSpeed;
            public ParticleSystem particles;
        }

        /// <summary>
        /// Runtime pairing of a wheel controller with its joint, built in SetUpWheels in the same
        /// order as the setups array.
        /// </summary>
        public struct WheelData
        {
            public WheelController wheelController;
            public WheelJoint2D joint;
        }

        /// <summary>
        /// State for ProcessLandingDetection. While airborne, timer is the time since leaving the
        /// ground; in the two TouchDown states it is the time since the first wheel group touched
        /// down. comboIndex is the combo level the next boosted landing uses.
        /// </summary>
        private struct LandingDetection
        {
            public enum State
            {
                Grounded,
                NotGroundedButNotMidAirYet,
                InMidAir,
                TouchDownOnFrontWheel,
                TouchDownOnRearWheel
            }

            public State state;
            public float timer;
            /// <summary>
            /// Chassis localEulerAngles.z when the first wheel group touched, in degrees.
            /// </summary>
            public float touchDownAngle;
            public float comboTimer;
            public int comboIndex;
        }

        /// <summary>
        /// Memory for ProcessFlips: the chassis right axis seen on the previous fixed step, and
        /// which vertical the axis last crossed and in which sense.
        /// </summary>
        private struct FlipState
        {
            public enum Direction
            {
                Up, Down
            }

            public Vector3 oldOrientation;
            public Direction lastDirectionCrossed;
            public bool clockwise;
        }

        /// <summary>
        /// Wheel groups. Drive torque for a group is divided evenly by the group's length, and a
        /// group counts as grounded if any one of its wheels is.
        /// </summary>
        public WheelSetup[] m_frontWheelSetups;
        public WheelSetup[] m_rearWheelSetups;
        [Tooltip("Center of mass in local space.")]
        public Vector2 m_centerOfMass;
        /// <summary>
        /// Applied once in Awake by multiplying the inertia Unity computed; 2 doubles it, and later
        /// edits have no effect.
        /// </summary>
        [Tooltip("Rotational inertia multiplier. Set it to 1 to leave the original value calculated by Unity. A larger rotational inertia makes it harder for the vehicle to rotate.")]
        public float m_rotationalInertiaMultiplier = 1;
        /// <summary>
        /// Top speed enforced per wheel in ApplyEngineTorque: driving torque stops once a wheel's
        /// angular speed reaches this speed divided by its radius.
        /// </summary>
        [Tooltip("Maximum speed (world units/second).")]
        public float m_maxSpeed;
        /// <summary>
        /// Baseline for the clamp in ProcessNeverExceedSpeed; the working cap
        /// m_currentNeverExceedSpeed starts here and is raised above it after a boosted landing.
        /// </summary>
        [Tooltip("Never exceed speed (in world units/second). This speed is almost never exceeded, only the turbo can exceed it but only temporarily.")]
        public float m_neverExceedSpeed = 40;
        /// <summary>
        /// Rate, in world units per second each second, at which the raised cap falls back: going
        /// from 50 to a baseline of 40 at a rate of 5 takes 2 seconds.
        /// </summary>
        [Tooltip("Speed at which the Never Exceed Speed goes back to its regular value when it has been increased by the turbo.")]
        public float m_neverExceedSpeedCoolDownSpeed = 5;
        [Tooltip("The engine power. It determines the acceleration of the vehicle.")]
        public float m_engineTorque;
        [Tooltip("Engine power *multiplier* when going in reverse.")]
        public float m_engineTorqueFactorInReverse;
        /// <summary>
        /// Both curves are sampled at the absolute local x speed; ComputePowerEfficiencyAtSpeed
        /// picks one by the current direction of travel, not by which input is held.
        /// </summary>
        [FormerlySerializedAs("m_powerEfficiencyOverSpeed")]
        [Tooltip("Power efficiency over speed when driving forward. X:Vehicle speed, Y:Power efficiency as a multiplier of Engine Torque (e.g. 1.0 means normal torque, 2.0 means twice the normal torque).")]
        public AnimationCurve m_forwardPowerEfficiencyOverSpeed;
        [Tooltip("Power efficiency over speed when driving backwards. X:Vehicle speed, Y:Power efficiency as a multiplier of Engine Torque (e.g. 1.0 means normal torque, 2.0 means twice the normal torque).")]
        public AnimationCurve m_backwardsPowerEfficiencyOverSpeed;
        /// <summary>
        /// Fraction of drive torque sent to the front group, the rest going to the rear: 0.25 sends
        /// 25% to the front and 75% to the rear.
        /// </summary>
        [Tooltip("0 = Rear-wheel drive, 0.5 = 4-wheel drive, 1 = front-wheel drive.")]
        public float m_powerDistribution;
        /// <summary>
        /// Applied through ApplyEngineTorque with a speed limit of 0, so it only acts while a wheel
        /// spins against the torque's sign and stops at rest.
        /// </summary>
        [Tooltip("Handbrake torque. Used when braking while the vehicle is moving forward.")]
        public float m_handbrakeTorque = 1.0f;
        /// <summary>
        /// Seconds for the forward, backward and turbo ramps to go from 0 to 1. Each step adds
        /// deltaTime divided by this, so 1 second at a 0.02 step takes 50 steps. Awake replaces 0
        /// with 0.0001 to keep the division finite.
        /// </summary>
        [Tooltip("This makes the acceleration reach its desired value after a specified time rather than instantanously. It kind of simulates the gas pedal being pushed progressively (useful if the user's input is just a button).")]
        public float m_progressiveAccelerationTime = 1.0f;
        [Tooltip("Speed at which the camera transition is triggered (as long as the turbo is active).")]
        public float m_speedNeededForCameraTransition = 15.0f;
        /// <summary>
        /// Turned into a force of mass times this value along the chassis right axis, so the added
        /// acceleration is the same whatever the mass.
        /// </summary>
        [Tooltip("Constant acceleration to apply to the vehicle while the turbo is on.")]
        public float m_turboAcceleration;
        /// <summary>
        /// RemainingTurbo runs from 1 down to 0; a value of 2 seconds drains 0.5 per second of
        /// active, grounded turbo.
        /// </summary>
        [Tooltip("How long does it take to use up a fully charged turbo.")]
        public float m_turboDepletionDuration = 2.0f;
        /// <summary>
        /// Charging adds deltaTime divided by this, capped at 1, so 5 seconds fills 0.2 per second.
        /// </summary>
        [Tooltip("How long does it take to fill up an empty turbo.")]
        public float m_turboChargeDuration = 5.0f;
        /// <summary>
        /// Countdown set when turbo turns off; charging waits for it to reach zero and for the
        /// turbo input to be released.
        /// </summary>
        [Tooltip("Delay before the turbo starts charging.")]
        public float m_turboChargeStartDelay = 2.0f;
        [Tooltip("Particle System for the turbo.")]
        public PSActor m_turboParticles;
        public TiltControl m_tiltControlSettings;
        [Tooltip("How long does the auto-brake take to kick in after releasing the controls, in seconds.")]
        public float m_autoBrakeDelay = 0.5f;
        /// <summary>
        /// Its sign is flipped when GoingBackwards, so the brake works against the direction of
        /// travel.
        /// </summary>
        [Tooltip("Auto-brake torque, i.e. its power. It must be >= 0.")]
        public float m_autoBrakeTorque = 200.0f;
        public SkiddingEffects m_skiddingEffects;

        /// <summary>
        /// Colliders that the chassis body touches and that IsGroundCollider accepts, each listed
        /// once. Filled by OnCollisionEnter2D, emptied by OnCollisionExit2D and pruned in Update.
        /// </summary>
        private List<Collider2D> m_groundCollidersInContact = new List<Collider2D>();
        /// <summary>
        /// Seconds since Grounded last held, reset to 0 in ProcessGroundedDetection; drives the
        /// tilt activation delay.
        /// </summary>
        private float m_inMidAirTimer;
        private bool m_cinematicModeEnabled;
        private Vector2 m_cinematicModeVelocity;
        private WheelData[] m_frontWheels;
        private WheelData[] m_rearWheels;
        /// <summary>
        /// Seconds each wheel group has stayed grounded without a break, with 0 meaning not
        /// grounded. The grounded properties and the landing and tilt logic test these for &gt; 0.
        /// </summary>
        private float m_frontWheelsGroundedTimer;
        private float m_rearWheelsGroundedTimer;
        private LandingDetection m_landingDetection;
        /// <summary>
        /// Countdown before turbo recharge may begin, in seconds.
        /// </summary>
        private float m_turboTimer;
        private FlipState m_flipState;
        /// <summary>
        /// Ramps kept within 0 to 1: Mathf.Lerp(0, 1, x) clamps x, so these updates act as Clamp01.
        /// Drive torque scales by the larger of the forward and backward ramps.
        /// </summary>
        private float m_currentProgressiveAccelerationFactor;
        private float m_currentProgressiveTurboFactor;
        private float m_currentProgressiveBackwardsFactor;
        private float m_autoBrakeTimer;
        /// <summary>
        /// Working speed cap, brought back to at least m_neverExceedSpeed by
        /// ProcessNeverExceedSpeed.
        /// </summary>
        private float m_currentNeverExceedSpeed;
        /// <summary>
        /// Effect instance spawned when turbo switches on and told to stop when it switches off; a
        /// new one is made on each activation.
        /// </summary>
        private PSActor m_turboPsActor;

        /// <summary>
        /// Default tuning has one combo level, so comboIndex modulo 1 stays 0 and every good
        /// landing gives the same boost of 10.
        /// </summary>
        public GoodLandingDetection m_goodLandingDetection = new GoodLandingDetection
        {
            minRequiredMidAirTime = 2.0f,
            maxTimeBetweenWheelsTouchDown = 0.8f,
            maxAngleDiff = 5.0f,
            comboTimeOut = 5.0f,
            comboLevels = new GoodLandingDetection.ComboLevel[]
            {
                new GoodLandingDetection.ComboLevel { boost = 10.0f, haloParticles = null }
            },
        };
        
        public VehiclePhysicsInput Input { get; set; }
        public VehicleController VehicleController { get; private set; }
        public Vector2 WorldVelocity
        {
            get { return RigidBody.velocity; }
        }
        public Vector2 LocalVelocity
        {
            get { return (Vector2)transform.InverseTransformDirection(RigidBody.velocity); }
        }
        /// <summary>
        /// Body contact with any ground collider counts on its own, so a vehicle lying on its roof
        /// on the ground is Grounded.
        /// </summary>
        public bool Grounded
        {
            get
            {
                return m_groundCollidersInContact.Count > 0
                    || m_frontWheelsGroundedTimer > 0
                    || m_rearWheelsGroundedTimer > 0;
            }
        }
        public bool AnyWheelGrounded
        {
            get
            {
                return m_frontWheelsGroundedTimer > 0
                    || m_rearWheelsGroundedTimer > 0;
            }
        }
        public bool BothWheelsGrounded
        {
            get
            {
                return m_frontWheelsGroundedTimer > 0
                    && m_rearWheelsGroundedTimer > 0;
            }
        }
        /// <summary>
        /// True when the chassis touches ground but neither wheel group does.
        /// </summary>
        public bool FlippedOver
        {
            get
            {
                return m_groundCollidersInContact.Count > 0
                    && m_frontWheelsGroundedTimer <= 0
                    && m_rearWheelsGroundedTimer <= 0;
            }
        }
        /// <summary>
        /// Local x is the chassis forward axis; a speed of zero counts as forward.
        /// </summary>
        public bool GoingBackwards
        {
            get
            {
                return LocalVelocity.x < 0;
            }
        }
        public bool IsTurboActive { get; private set; }
        public Rigidbody2D RigidBody { get; private set; }
        /// <summary>
        /// Turning it on makes the body kinematic and gives it the stored cinematic velocity, so it
        /// moves at that velocity regardless of forces. Turning it off only makes the body dynamic
        /// again and keeps the current velocity. FixedUpdate gates its input handling on
        /// VehicleController.CinematicModeEnabled, while ProcessAutoBrake reads this property.
        /// </summary>
        public bool CinematicModeEnabled
        {
            get { return m_cinematicModeEnabled; }
            set
            {
                if (value != m_cinematicModeEnabled)
                {
                    m_cinematicModeEnabled = value;
                    if (m_cinematicModeEnabled)
                    {
                        RigidBody.isKinematic = true;
                        RigidBody.velocity = m_cinematicModeVelocity;
                    }
                    else
                    {
                        RigidBody.isKinematic = false;
                    }
                }
            }
        }
        /// <summary>
        /// The velocity is stored either way but pushed to the body at once only while cinematic
        /// mode is on; otherwise it is applied the next time the mode is enabled.
        /// </summary>
        public Vector2 CinematicModeVelocity
        {
            get { return m_cinematicModeVelocity; }
            set
            {
                m_cinematicModeVelocity = value;
                if (CinematicModeEnabled)
                {
                    RigidBody.velocity = value;
                }
            }
        }
        /// <summary>
        /// Returns the field itself; after LetWheelsLoose it is an empty array.
        /// </summary>
        public WheelData[] FrontWheels
        {
            get { return m_frontWheels; }
        }
        public WheelData[] RearWheels
        {
            get { return m_rearWheels; }
        }
        /// <summary>
        /// Fraction of a full turbo, from 0 to 1.
        /// </summary>
        public float RemainingTurbo { get; private set; }
        /// <summary>
        /// Full rotations counted during the current airborne stretch; ProcessFlips zeroes both on
        /// every grounded step.
        /// </summary>
        public int FrontFlipCount { get; private set; }
        public int BackFlipCount { get; private set; }
        public float CurrentProgressiveAccelerationFactor { get { return m_currentProgressiveAccelerationFactor; } }
        public float CurrentProgressiveTurboFactor { get { return m_currentProgressiveTurboFactor; } }
        public float CurrentProgressiveBackwardsFactor { get { return m_currentProgressiveBackwardsFactor; } }
        
        /// <summary>
        /// Caches components and applies one-time body settings. The flip state starts with the
        /// current right axis, so the first ProcessFlips comparison is made against a real
        /// orientation rather than a zero vector, and turbo starts full.
        /// </summary>
        public void Awake()
        {
            RigidBody = GetComponent<Rigidbody2D>();
            VehicleController = GetComponent<VehicleController>();
            RigidBody.centerOfMass = m_centerOfMass;
            // Multiplies the inertia Unity computed for the body, after the center of mass has
            // been set.
            RigidBody.inertia *= m_rotationalInertiaMultiplier;
            m_flipState.oldOrientation = transform.TransformDirection(Vector3.right);
            RemainingTurbo = 1.0f;
            m_progressiveAccelerationTime = m_progressiveAccelerationTime == 0 ? 0.0001f : m_progressiveAccelerationTime;
            m_currentNeverExceedSpeed = m_neverExceedSpeed;

            // Wheel controllers receive their owner here in Awake, before the wheel data is built
            // in Start.
            foreach (WheelSetup wheelSetup in m_frontWheelSetups)
            {
                wheelSetup.wheelController.OwningVehiclePhysics = this;
            }

            foreach (WheelSetup wheelSetup in m_rearWheelSetups)
            {
                wheelSetup.wheelController.OwningVehiclePhysics = this;
            }
        }

        /// <summary>
        /// Runs after Awake and before the first FixedUpdate, which reads m_frontWheels and
        /// m_rearWheels.
        /// </summary>
        public void Start()
        {
            SetUpWheels(m_frontWheelSetups, out m_frontWheels);
            SetUpWheels(m_rearWheelSetups, out m_rearWheels);
        }

        /// <summary>
        /// Applies per-level tuning. Setting both the baseline and the working never-exceed speed
        /// drops any raised cap at once. Only the fields listed here change, so
        /// torqueWhenBothWheelsGrounded and activationDelay keep their values. A turbo effect
        /// already running keeps its instance, and the new prefab is used on the next activation.
        /// </summary>
        public void ApplyOverride(VehiclePhysicsOverride vpo)
        {
            RigidBody.gravityScale = vpo.gravityScale;
            m_maxSpeed = vpo.maxSpeed;
            m_neverExceedSpeed = vpo.neverExceedSpeed;
            m_currentNeverExceedSpeed = vpo.neverExceedSpeed;
            m_engineTorque = vpo.engineTorque;
            m_engineTorqueFactorInReverse = vpo.engineTorqueFactorInReverse;
            m_turboParticles = vpo.turboParticles;
            m_tiltControlSettings.torque = vpo.tiltControlTorque;
            m_tiltControlSettings.maxAngularSpeed = vpo.tiltControlMaxAngularSpeed;

            // Copies halo particles up to the shorter of the two arrays; with 3 combo levels and 2
            // override entries, level 3 keeps its previous particles.
            for (int i = 0; i < m_goodLandingDetection.comboLevels.Length; ++i)
            {
                if (i < vpo.goodLandingHaloParticles.Length)
                {
                    m_goodLandingDetection.comboLevels[i].haloParticles = vpo.goodLandingHaloParticles[i];
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// For each setup, picks the first WheelJoint2D on this GameObject whose connected body is
        /// on the wheel's GameObject, then writes the suspension settings into it. Every setup
        /// needs such a joint, since the joint's suspension is read right after the search.
        /// </summary>
        private void SetUpWheels(WheelSetup[] wheelSetups, out WheelData[] wheelDatas)
        {
            WheelJoint2D[] wheelJoints = gameObject.GetComponents<WheelJoint2D>();

            wheelDatas = new WheelData[wheelSetups.Length];

            for (int i = 0; i < wheelDatas.Length; ++i)
            {
                wheelDatas[i].wheelController = wheelSetups[i].wheelController;

                for (int j = 0; j < wheelJoints.Length; ++j)
                {
                    if (wheelJoints[j].connectedBody.gameObject == wheelDatas[i].wheelController.gameObject)
                    {
                        wheelDatas[i].joint = wheelJoints[j];
                        break;
                    }
                }

                // JointSuspension2D is a struct, so it is copied, edited and assigned back;
                // editing the copy alone would leave the joint unchanged.
                JointSuspension2D suspension = wheelDatas[i].joint.suspension;
                suspension.angle = wheelSetups[i].suspensionAngle;
                suspension.dampingRatio = wheelSetups[i].suspensionDampingRatio;
                wheelDatas[i].joint.suspension = suspension;
            }
        }

        /// <summary>
        /// Order matters: grounded detection runs first so that engine, brake and tilt read this
        /// step's timers. While the VehicleController is in cinematic mode, reset, grounded
        /// detection, engine, auto-brake and tilt are skipped and the grounded timers keep their
        /// last values. Turbo, landing detection, the speed cap, skidding effects and flip counting
        /// still run.
        /// </summary>
        public void FixedUpdate()
        {
            if (VehicleController.CinematicModeEnabled == false)
            {
                // ResetVehicle runs on every fixed step the flag is set, lifting the vehicle 3
                // units each time.
                if (Input.resetVehicle)
                {
                    ResetVehicle();
                }
                
                ProcessGroundedDetection();
                ProcessEnginePower();
                ProcessAutoBrake();
                ProcessTiltControl();
            }

            ProcessTurbo();
            ProcessLandingDetection();
            ProcessNeverExceedSpeed();
            UpdateSkiddingEffects();
            ProcessFlips();
        }

        /// <summary>
        /// Drops listed colliders that are destroyed (Unity's == null) or inactive, so they cannot
        /// keep Grounded or FlippedOver true.
        /// </summary>
        public void Update()
        {
            m_groundCollidersInContact.RemoveAll((Collider2D a) => { return a == null || a.isActiveAndEnabled == false; });
        }

        /// <summary>
        /// Lifts the transform 3 units and sets its rotation to identity; velocities are left as
        /// they were.
        /// </summary>
        public void ResetVehicle()
        {
            transform.position += new Vector3(0.0f, 3.0f, 0.0f);
            transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Adds deltaTime while any wheel in the group is grounded and resets to 0 otherwise; an
        /// empty group, as after LetWheelsLoose, leaves the timer at 0.
        /// </summary>
        private void ProcessWheelsGroundedDetection(WheelData[] wheels, ref float groundedTimer)
        {
            bool grounded = false;

            for (int i = 0; i < wheels.Length; ++i)
            {
                if (wheels[i].wheelController.Grounded)
                {
                    grounded = true;
                    break;
                }
            }

            if (grounded)
            {
                groundedTimer += Time.deltaTime;
            }
            else
            {
                groundedTimer = 0;
            }
        }

        /// <summary>
        /// Updates both wheel timers before reading Grounded, so the mid-air timer uses this step's
        /// wheel state together with the body contacts.
        /// </summary>
        private void ProcessGroundedDetection()
        {
            ProcessWheelsGroundedDetection(m_frontWheels, ref m_frontWheelsGroundedTimer);
            ProcessWheelsGroundedDetection(m_rearWheels, ref m_rearWheelsGroundedTimer);

            if (Grounded)
            {
                m_inMidAirTimer = 0;
            }
            else
            {
                m_inMidAirTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Only the magnitude of speed is used, while the curve follows the current direction of
        /// travel; pressing reverse while still rolling forward samples the forward curve.
        /// </summary>
        private float ComputePowerEfficiencyAtSpeed(float speed)
        {
            if (!GoingBackwards)
            {
                return m_forwardPowerEfficiencyOverSpeed.Evaluate(Mathf.Abs(speed));
            }
                
            return m_backwardsPowerEfficiencyOverSpeed.Evaluate(Mathf.Abs(speed));
        }

        /// <summary>
        /// Braking while moving forward (local x &gt; 0) acts as a handbrake: the forward ramp
        /// decays, m_handbrakeTorque is applied to every wheel with a speed limit of 0, and the
        /// method returns. Otherwise braking drives in reverse. Torque per group is its share times
        /// m_engineTorque times efficiency times the larger ramp, taken before this step's ramp
        /// update. Example: torque 100, distribution 0.5, efficiency 1.2 and ramp 0.5 give 30 per
        /// group, or 15 per wheel for two wheels.
        /// </summary>
        private void ProcessEnginePower()
        {
            // Ramp step per fixed update.
            float progressiveAccelerationFactor = Time.deltaTime / m_progressiveAccelerationTime;
            float progressiveBackwardsAccelerationFactor = Time.deltaTime / m_progressiveAccelerationTime;
            
            // With no drive input, or when out of fuel, control falls through to the end, where
            // both ramps decay.
            if (Input.accelerating || Input.braking)
            {
                if (!VehicleController.IsOutOfFuel)
                {
                    if (Input.braking)
                    {
                        if (LocalVelocity.x > 0.0f)
                        {
                            m_currentProgressiveAccelerationFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveAccelerationFactor - progressiveAccelerationFactor);
                            ApplyEngineTorque(m_rearWheels, 0, m_handbrakeTorque);
                            ApplyEngineTorque(m_frontWheels, 0, m_handbrakeTorque);
                            
                            return;
                        }
                    }

                    float powerEfficiencyAtSpeed = ComputePowerEfficiencyAtSpeed(LocalVelocity.x);
                    // With the larger ramp, switching input from forward to reverse keeps full
                    // magnitude at once: a forward ramp of 1 and a backward ramp of 0 still give a
                    // factor of 1.
                    float rearTorque = (1.0f - m_powerDistribution) * m_engineTorque * powerEfficiencyAtSpeed * Mathf.Max(m_currentProgressiveAccelerationFactor, m_currentProgressiveBackwardsFactor);
                    float frontTorque = m_powerDistribution * m_engineTorque * powerEfficiencyAtSpeed * Mathf.Max(m_currentProgressiveAccelerationFactor, m_currentProgressiveBackwardsFactor);

                    if (Input.accelerating)
                    {
                        // Accelerating raises the forward ramp and lowers the backward one, each
                        // clamped to 0 to 1, so 0.98 plus 0.04 gives 1, not 1.02.
                        m_currentProgressiveAccelerationFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveAccelerationFactor + progressiveAccelerationFactor);
                        m_currentProgressiveBackwardsFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveBackwardsFactor - progressiveBackwardsAccelerationFactor);
                    }
                    else
                    {
                        m_currentProgressiveBackwardsFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveBackwardsFactor + progressiveBackwardsAccelerationFactor);
                        
                        // Reverse flips the sign and scales by the reverse factor; a factor of 0.5
                        // gives half the forward torque in the other direction.
                        frontTorque *= -m_engineTorqueFactorInReverse;
                        rearTorque *= -m_engineTorqueFactorInReverse;
                    }

                    ApplyEngineTorque(m_rearWheels, m_maxSpeed, rearTorque);
                    ApplyEngineTorque(m_frontWheels, m_maxSpeed, frontTorque);
                    
                    return;
                }
            }

            // Both ramps fall by one step each, so releasing after a full 1 second ramp brings
            // them to 0 after another second.
            m_currentProgressiveAccelerationFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveAccelerationFactor - progressiveAccelerationFactor);
            m_currentProgressiveBackwardsFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveBackwardsFactor - progressiveBackwardsAccelerationFactor);
        }

        /// <summary>
        /// Counts the seconds spent with no input, fuel left and cinematic mode off. At
        /// m_autoBrakeDelay or beyond, brake torque goes to every wheel with a speed limit of 0, so
        /// it only slows the wheels and stops at rest. With a delay of 0 or less it applies on
        /// every step, since a timer reset to 0 already meets it.
        /// </summary>
        private void ProcessAutoBrake()
        {
            if (Input.AnyInputPressed || VehicleController.IsOutOfFuel || CinematicModeEnabled)
            {
                m_autoBrakeTimer = 0.0f;
            }
            else
            {
                m_autoBrakeTimer += Time.deltaTime;
            }

            if (m_autoBrakeTimer >= m_autoBrakeDelay)
            {
                float autoBrakeTorque = GoingBackwards ? -m_autoBrakeTorque : m_autoBrakeTorque;
                ApplyEngineTorque(m_rearWheels, 0, autoBrakeTorque);
                ApplyEngineTorque(m_frontWheels, 0, autoBrakeTorque);
            }
        }

        /// <summary>
        /// Splits the torque evenly over the whole group, then adds each share only to grounded
        /// wheels, so an airborne wheel's share is lost: 30 over two wheels with one grounded
        /// applies 15. An empty group applies nothing.
        /// </summary>
        private void ApplyEngineTorque(WheelData[] wheels, float maxSpeed, float engineTorque)
        {
            float individualEngineTorque = engineTorque != float.PositiveInfinity ?
                                           engineTorque / wheels.Length :
                                           float.PositiveInfinity;

            for (int i = 0; i < wheels.Length; ++i)
            {
                WheelData wheel = wheels[i];

                if (wheel.wheelController.Grounded)
                {
                    // Limit in degrees per second, as Rigidbody2D.angularVelocity uses: maxSpeed
                    // 10 and radius 0.5 give 20 rad/s, about 1146 deg/s, negated here.
                    float maxSpeedDegPerSec = -maxSpeed / wheel.wheelController.Radius * Mathf.Rad2Deg;
                    float actualSpeedDegPerSec = wheel.wheelController.RigidBody.angularVelocity;

                    // A negative torque is added only while the wheel spins above -limit, and a
                    // positive one only while it spins below +limit, so torque stops once the
                    // wheel reaches maxSpeed in the torque's own direction. With maxSpeed 0 a
                    // torque only acts while the wheel turns against it, which makes it a brake
                    // that does not reverse the wheel.
                    if ((individualEngineTorque < 0.0f && actualSpeedDegPerSec > maxSpeedDegPerSec) ||
                        (individualEngineTorque > 0.0f && actualSpeedDegPerSec < -maxSpeedDegPerSec))
                    {
                        wheel.wheelController.RigidBody.AddTorque(individualEngineTorque);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a torque magnitude: the air torque once the vehicle has been airborne for at least
        /// activationDelay, the both-grounded torque when both wheel groups are down, and 0 when
        /// grounded with one group or only the body touching. Brake gives it a negative sign and
        /// takes priority over accelerate. Nothing is done when out of fuel.
        /// </summary>
        private void ProcessTiltControl()
        {
            if (VehicleController.IsOutOfFuel)
            {
                return;
            }

            float tiltControlTorque = 0.0f;

            if (!Grounded)
            {
                if (m_inMidAirTimer >= m_tiltControlSettings.activationDelay)
                {
                    tiltControlTorque = m_tiltControlSettings.torque;
                }
            }
            else if (m_frontWheelsGroundedTimer > 0.0f &&
                m_rearWheelsGroundedTimer > 0.0f)
            {
                tiltControlTorque = m_tiltControlSettings.torqueWhenBothWheelsGrounded;
            }

            // Holds the signed torque; it stays 0 when neither input is held.
            float tiltControlTorqueSign = 0.0f;

            if (Input.braking)
            {
                tiltControlTorqueSign = -tiltControlTorque;
            }
            else if (Input.accelerating)
            {
                tiltControlTorqueSign = tiltControlTorque;
            }

            float rigidBodyAngularSpeed = RigidBody.angularVelocity;

            // Torque is added only while the chassis spins slower than maxAngularSpeed in the
            // torque's direction: with a limit of 180 and a positive torque, an angular velocity
            // of 200 skips the push.
            if ((tiltControlTorqueSign > 0.0f && rigidBodyAngularSpeed < m_tiltControlSettings.maxAngularSpeed) ||
                (tiltControlTorqueSign < 0.0f && rigidBodyAngularSpeed > -m_tiltControlSettings.maxAngularSpeed))
            {
                RigidBody.AddTorque(tiltControlTorqueSign);
            }
        }

        /// <summary>
        /// Fills the turbo to 1 without touching the recharge countdown.
        /// </summary>
        public void RefillTurbo()
        {
            RemainingTurbo = 1.0f;
        }
        
        /// <summary>
        /// Turbo switches on only with the input held, a wheel group grounded and some turbo left.
        /// Once on, it stays on while the input is held, even in the air, but force and drain apply
        /// only while a wheel group is grounded. It turns off on release or when empty. When off,
        /// recharge starts after m_turboChargeStartDelay and only while the input is released.
        /// </summary>
        private void ProcessTurbo()
        {
            bool oldIsTurboActive = IsTurboActive;

            float progressiveAccelerationFactor = Time.deltaTime / m_progressiveAccelerationTime;

            if (!IsTurboActive)
            {
                IsTurboActive = Input.turbo &&
                                AnyWheelGrounded &&
                                RemainingTurbo > 0.0f;

                // Holding turbo while grounded with an empty tank raises TurboUsedWhileOutOfTurbo
                // on every such fixed step.
                if (Input.turbo && AnyWheelGrounded && RemainingTurbo <= 0.0f)
                {
                    GameController.Instance.TurboUsedWhileOutOfTurbo.Invoke();
                }
            }
            else
            {
                IsTurboActive = Input.turbo;
            }

            if (!IsTurboActive)
            {
                // On the step turbo turns off, the countdown restarts at the full delay; on later
                // off steps it counts down.
                m_turboTimer = oldIsTurboActive ? m_turboChargeStartDelay : m_turboTimer - Time.deltaTime;

                m_currentProgressiveTurboFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveTurboFactor - progressiveAccelerationFactor);

                if (Input.turbo == false &&
                    m_turboTimer <= 0.0f)
                {
                    // With a 5 second charge duration and a 0.02 step this adds 0.004 per step, up
                    // to 1, and the countdown stays pinned at 0 while charging.
                    RemainingTurbo = Mathf.Min(RemainingTurbo + Time.deltaTime / m_turboChargeDuration, 1.0f);
                    m_turboTimer = 0.0f;
                }
            }
            else if (IsTurboActive && AnyWheelGrounded)
            {
                // AddRelativeForce takes local coordinates, so the push follows the chassis right
                // axis, and multiplying by mass makes it an acceleration of m_turboAcceleration.
                Vector2 forceAcceleration = RigidBody.mass * m_turboAcceleration * Vector3.right;
                RigidBody.AddRelativeForce(forceAcceleration);

                if (BothWheelsGrounded)
                {
                    // Extra chassis torque on top of any from ProcessTiltControl, with no angular
                    // speed limit.
                    RigidBody.AddTorque(m_tiltControlSettings.torqueWhenBothWheelsGrounded);
                }

                RemainingTurbo -= Time.deltaTime / m_turboDepletionDuration;

                m_currentProgressiveTurboFactor = Mathf.Lerp(0.0f, 1.0f, m_currentProgressiveTurboFactor + progressiveAccelerationFactor);

                // Emptying the tank ends turbo on this step and starts the recharge delay, so
                // recharge needs both that delay and the input released.
                if (RemainingTurbo <= 0.0f)
                {
                    RemainingTurbo = 0.0f;
                    IsTurboActive = false;
                    m_turboTimer = m_turboChargeStartDelay;
                }
            }

            // Effects follow the change of state between the start and the end of this step, so
            // the off handling also runs on the step the turbo empties.
            if (!oldIsTurboActive && IsTurboActive)
            {
                m_turboPsActor = Instantiate(m_turboParticles);
                VehicleController.AddParticleSystemAtSpecificPoint(m_turboPsActor.gameObject, m_turboPsActor.point);
                VehicleController.VehicleAudio.OnTurboOn();
            }
            else if (oldIsTurboActive && !IsTurboActive)
            {
                VehicleController.VehicleAudio.OnTurboOff();
                if (m_turboPsActor != null)
                {
                    m_turboPsActor.StopParticles();
                }
            }
        }

        /// <summary>
        /// Grounded moves to NotGroundedButNotMidAirYet when the vehicle leaves the ground, then
        /// back to Grounded if it lands before minRequiredMidAirTime, or else on to InMidAir. A
        /// landing from InMidAir judges the landing at once (both groups), ends the jump (body
        /// only), or waits in a TouchDown state for the other group. With 2 seconds required,
        /// landing after 1.5 seconds triggers nothing.
        /// </summary>
        private void ProcessLandingDetection()
        {
            // Runs every step in every state, so the combo window also counts time spent on the
            // ground.
            m_landingDetection.comboTimer += Time.deltaTime;

            switch (m_landingDetection.state)
            {
                case LandingDetection.State.Grounded:
                    {
                        if (!Grounded)
                        {
                            m_landingDetection.timer = 0.0f;
                            m_landingDetection.state = LandingDetection.State.NotGroundedButNotMidAirYet;
                        }
                    }
                    break;

                case LandingDetection.State.NotGroundedButNotMidAirYet:
                    {
                        m_landingDetection.timer += Time.deltaTime;

                        if (Grounded)
                        {
                            m_landingDetection.state = LandingDetection.State.Grounded;
                        }
                        else if (m_landingDetection.timer >= m_goodLandingDetection.minRequiredMidAirTime)
                        {
                            m_landingDetection.state = LandingDetection.State.InMidAir;
                        }
                    }
                    break;

                case LandingDetection.State.InMidAir:
                    {
                        m_landingDetection.timer += Time.deltaTime;

                        if (Grounded)
                        {
                            // Body contact with no wheel grounded ends the jump with no landing
                            // check.
                            if (m_frontWheelsGroundedTimer <= 0.0f && m_rearWheelsGroundedTimer <= 0.0f)
                            {
                                m_landingDetection.state = LandingDetection.State.Grounded;
                            }
                            else if (m_frontWheelsGroundedTimer > 0.0f && m_rearWheelsGroundedTimer > 0.0f)
                            {
                                OnPotentiallyGoodLandingDetected();
                                m_landingDetection.state = LandingDetection.State.Grounded;
                            }
                            else
                            {
                                m_landingDetection.state = m_frontWheelsGroundedTimer > 0.0f
                                    ? LandingDetection.State.TouchDownOnFrontWheel
                                    : LandingDetection.State.TouchDownOnRearWheel;
                                m_landingDetection.timer = 0.0f;
                                // The timer restarts here to measure the gap until the other group
                                // touches, and the chassis angle is kept for later comparison.
                                m_landingDetection.touchDownAngle = transform.localEulerAngles.z;
                            }
                        }
                    }
                    break;

                case LandingDetection.State.TouchDownOnFrontWheel:
                case LandingDetection.State.TouchDownOnRearWheel:
                    {
                        float firstTouchedFrontOrRearWheelGroundedTimer;
                        float secondTouchedFrontOrRearWheelGroundedTimer;

                        if (m_landingDetection.state == LandingDetection.State.TouchDownOnFrontWheel)
                        {
                            firstTouchedFrontOrRearWheelGroundedTimer = m_frontWheelsGroundedTimer;
                            secondTouchedFrontOrRearWheelGroundedTimer = m_rearWheelsGroundedTimer;
                        }
                        else
                        {
                            firstTouchedFrontOrRearWheelGroundedTimer = m_rearWheelsGroundedTimer;
                            secondTouchedFrontOrRearWheelGroundedTimer = m_frontWheelsGroundedTimer;
                        }

                        m_landingDetection.timer += Time.deltaTime;

                        // Only the first group down: keep waiting. Neither group: the vehicle
                        // bounced back into the air, and the timer keeps running from the first
                        // touch until a new touchdown resets it. Both groups: judge the landing.
                        // Only the second group: the first lifted off before the second landed, so
                        // the jump ends without a check.
                        if (firstTouchedFrontOrRearWheelGroundedTimer > 0.0f && secondTouchedFrontOrRearWheelGroundedTimer <= 0.0f)
                        {
                            // Stay on this state
                        }
                        else if (firstTouchedFrontOrRearWheelGroundedTimer <= 0.0f && secondTouchedFrontOrRearWheelGroundedTimer <= 0.0f)
                        {
                            m_landingDetection.state = LandingDetection.State.InMidAir;
                        }
                        else if (firstTouchedFrontOrRearWheelGroundedTimer > 0.0f && secondTouchedFrontOrRearWheelGroundedTimer > 0.0f)
                        {
                            // A 0.5 second gap with a 0.8 limit passes, and then the current angle
                            // must fall within touchDownAngle ± maxAngleDiff as judged by
                            // HYMath.IsAngleWithinRange.
                            if (m_landingDetection.timer <= m_goodLandingDetection.maxTimeBetweenWheelsTouchDown)
                            {
                                if (HYMath.IsAngleWithinRange(transform.localEulerAngles.z, m_landingDetection.touchDownAngle - m_goodLandingDetection.maxAngleDiff,
                                    m_landingDetection.touchDownAngle + m_goodLandingDetection.maxAngleDiff))
                                {
                                    OnPotentiallyGoodLandingDetected();
                                }
                            }

                            m_landingDetection.state = LandingDetection.State.Grounded;
                        }
                        else
                        {
                            m_landingDetection.state = LandingDetection.State.Grounded;
                        }
                    }
                    break;

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Boosts only when moving forward in local x and when at least one combo level exists. The
        /// landing line runs from the first grounded rear wheel's last contact point to the first
        /// grounded front wheel's, and a group with no grounded wheel contributes the zero vector.
        /// If the velocity does not point forward along that line, nothing changes and the combo
        /// does not advance.
        /// </summary>
        private void OnPotentiallyGoodLandingDetected()
        {
            if (LocalVelocity.x > 0.0f)
            {
                if (m_goodLandingDetection.comboLevels.Length > 0)
                {
                    // Compute the landing line going through the two wheels
                    Vector2 frontContactPoint = Vector2.zero;

                    for (int i = 0; i < m_frontWheels.Length; ++i)
                    {
                        WheelData wheelData = m_frontWheels[i];

                        if (wheelData.wheelController.Grounded)
                        {
                            frontContactPoint = wheelData.wheelController.ContactPointOfLastCollision;
                            break;
                        }
                    }

                    Vector2 rearContactPoint = Vector2.zero;

                    for (int i = 0; i < m_rearWheels.Length; ++i)
                    {
                        WheelData wheelData = m_rearWheels[i];

                        if (wheelData.wheelController.Grounded)
                        {
                            rearContactPoint = wheelData.wheelController.ContactPointOfLastCollision;
                            break;
                        }
                    }

                    Vector2 landingLineDirection = (frontContactPoint - rearContactPoint).normalized;
                    Vector2 landingLineDownVector = new Vector2(-landingLineDirection.y, landingLineDirection.x);

                    // Resets the combo before the velocity check, so a stale combo is reset even
                    // when no boost follows.
                    if (m_landingDetection.comboTimer > m_goodLandingDetection.comboTimeOut)
                    {
                        m_landingDetection.comboIndex = 0;
                    }

                    float velocityDotDirection = Vector2.Dot(RigidBody.velocity, landingLineDirection);

                    if (velocityDotDirection > 0.0f)
                    {
                        // Project velocity vector onto landing line direction
                        Vector2 projectedVelocity = velocityDotDirection * landingLineDirection;
                        Vector2 downwardVelocity = landingLineDownVector * m_goodLandingDetection.downVelocityFactor;
                        Vector2 boostVelocity = projectedVelocity.normalized * m_goodLandingDetection.comboLevels[m_landingDetection.comboIndex].boost;
                        // Velocity (10, -6), line (1, 0), boost 10 and down factor -2 give
                        // projection (10, 0), boost (10, 0) and down (0, -2), so the new velocity
                        // is (20, -2).
                        Vector2 newVelocity = projectedVelocity + boostVelocity + downwardVelocity;
                        RigidBody.velocity = newVelocity;
                        RigidBody.angularVelocity = m_goodLandingDetection.angularVelocityFactor;

                        // Each wheel body gets the same linear velocity as the chassis.
                        for (int i = 0; i < m_frontWheels.Length; ++i)
                        {
                            m_frontWheels[i].wheelController.RigidBody.velocity = newVelocity;
                        }

                        for (int i = 0; i < m_rearWheels.Length; ++i)
                        {
                            m_rearWheels[i].wheelController.RigidBody.velocity = newVelocity;
                        }

                        // Raises the working cap to the new speed so ProcessNeverExceedSpeed,
                        // which runs later in this FixedUpdate, does not clamp the boost away; the
                        // cap then decays. A base of 40 and a new speed of 45 give a cap of 45,
                        // back at 40 after 1 second at a cooldown of 5.
                        m_currentNeverExceedSpeed = Mathf.Max(m_neverExceedSpeed, RigidBody.velocity.magnitude);

                        if (m_goodLandingDetection.comboLevels[m_landingDetection.comboIndex].haloParticles != null)
                        {
                            ParticleSystem haloParticles = Instantiate(m_goodLandingDetection.comboLevels[m_landingDetection.comboIndex].haloParticles);

                            if (haloParticles != null)
                            {
                                Transform pointOfInterest = VehicleController.GetPointOfInterest(VehicleController.PointOfInterest.GoodLanding);
                                haloParticles.transform.SetParent(pointOfInterest, false);
                                haloParticles.transform.localPosition = Vector3.zero;
                            }
                        }

                        // Reports the 1-based level used; with 3 levels, consecutive combos report
                        // 1, 2, 3, 1 because the index wraps.
                        GameController.Instance.GoodLanding.Invoke(m_landingDetection.comboIndex + 1);

                        VehicleController.VehicleAudio.OnGoodLanding();
                        m_landingDetection.comboIndex = (m_landingDetection.comboIndex + 1) % m_goodLandingDetection.comboLevels.Length;
                        m_landingDetection.comboTimer = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// On the ground the whole velocity magnitude is clamped; in the air only world x is, so
        /// falling speed is not limited. The cap decays toward the baseline after the clamp, so
        /// this step uses the cap from before the decay.
        /// </summary>
        private void ProcessNeverExceedSpeed()
        {
            if (Grounded)
            {
                RigidBody.velocity = Vector2.ClampMagnitude(RigidBody.velocity, m_currentNeverExceedSpeed);
            }
            else
            {
                Vector2 velocity = RigidBody.velocity;
                velocity.x = Mathf.Clamp(velocity.x, -m_currentNeverExceedSpeed, m_currentNeverExceedSpeed);
                RigidBody.velocity = velocity;
            }

            m_currentNeverExceedSpeed -= m_neverExceedSpeedCoolDownSpeed * Time.deltaTime;
            m_currentNeverExceedSpeed = Mathf.Max(m_currentNeverExceedSpeed, m_neverExceedSpeed);
        }

        /// <summary>
        /// Each wheel controller handles its own skidding effects; none run once LetWheelsLoose has
        /// emptied the groups.
        /// </summary>
        private void UpdateSkiddingEffects()
        {
            foreach (WheelData wheel in m_frontWheels)
            {
                wheel.wheelController.UpdateSkiddingEffects();
            }

            foreach (WheelData wheel in m_rearWheels)
            {
                wheel.wheelController.UpdateSkiddingEffects();
            }
        }

        /// <summary>
        /// Tracks the chassis right axis in world space. When it passes straight up, with world y ≥
        /// 0 on both samples and world x changing sign, an Up crossing is recorded with its sense;
        /// passing straight down likewise records Down. A counter-clockwise Up followed by a
        /// counter-clockwise Down counts a back flip, and a clockwise Down followed by a clockwise
        /// Up counts a front flip, so one full turn counts once.
        /// </summary>
        private void ProcessFlips()
        {
            Vector3 currentOrientation = transform.TransformDirection(Vector3.right);

            if (Grounded)
            {
                FrontFlipCount = 0;
                BackFlipCount = 0;
            }
            else
            {
                float oldOrientationDotUp = Vector3.Dot(m_flipState.oldOrientation, Vector3.up);
                float oldOrientationDotRight = Vector3.Dot(m_flipState.oldOrientation, Vector3.right);
                float orientationDotUp = Vector3.Dot(currentOrientation, Vector3.up);
                float orientationDotRight = Vector3.Dot(currentOrientation, Vector3.right);

                FlipState.Direction directionCrossed = m_flipState.lastDirectionCrossed;
                bool clockwise = m_flipState.clockwise;

                if (oldOrientationDotUp >= 0.0f && orientationDotUp >= 0.0f)
                {
                    // Moving from x < 0 to x ≥ 0 in the upper half means the axis turned clockwise
                    // past straight up.
                    if (oldOrientationDotRight < 0.0f && orientationDotRight >= 0.0f)
                    {
                        directionCrossed = FlipState.Direction.Up;
                        clockwise = true;
                    }
                    else if (oldOrientationDotRight >= 0.0f && orientationDotRight < 0.0f)
                    {
                        directionCrossed = FlipState.Direction.Up;
                        clockwise = false;
                    }
                }

                if (oldOrientationDotUp < 0.0f && orientationDotUp < 0.0f)
                {
                    // In the lower half the same change of x means a counter-clockwise turn past
                    // straight down.
                    if (oldOrientationDotRight < 0.0f && orientationDotRight >= 0.0f)
                    {
                        directionCrossed = FlipState.Direction.Down;
                        clockwise = false;
                    }
                    else if (oldOrientationDotRight >= 0.0f && orientationDotRight < 0.0f)
                    {
                        directionCrossed = FlipState.Direction.Down;
                        clockwise = true;
                    }
                }

                if (m_flipState.lastDirectionCrossed == FlipState.Direction.Up &&
                    !m_flipState.clockwise &&
                    directionCrossed == FlipState.Direction.Down &&
                    !clockwise)
                {
                    ++BackFlipCount;
                    // Events receive the count clamped to 4, so a fifth flip still reports 4.
                    GameController.Instance.BackFlipDetected.Invoke(Mathf.Clamp(BackFlipCount, 0, 4));
                }

                if (m_flipState.lastDirectionCrossed == FlipState.Direction.Down &&
                    m_flipState.clockwise &&
                    directionCrossed == FlipState.Direction.Up &&
                    clockwise)
                {
                    ++FrontFlipCount;
                    GameController.Instance.FrontFlipDetected.Invoke(Mathf.Clamp(FrontFlipCount, 0, 4));
                }

                // The previous crossing is replaced only by a new one; steps without a crossing
                // keep it.
                m_flipState.lastDirectionCrossed = directionCrossed;
                m_flipState.clockwise = clockwise;
            }

            // Updated on every step, grounded or not, so crossings are judged only between
            // consecutive fixed steps, and a step whose two samples lie in different halves
            // records no crossing.
            m_flipState.oldOrientation = currentOrientation;
        }

        /// <summary>
        /// Frees every wheel: its joint is disabled, it moves to the Debris layer and it is
        /// unparented. The groups are then replaced with empty arrays, so the wheel timers stay 0,
        /// the drive, brake and skidding loops do nothing, and Grounded depends only on body
        /// contacts.
        /// </summary>
        public void LetWheelsLoose()
        {
            int debrisLayer = LayerMask.NameToLayer("Debris");
            foreach (WheelData wheel in m_frontWheels)
            {
                wheel.joint.enabled = false;
                wheel.wheelController.gameObject.layer = debrisLayer;
                wheel.wheelController.transform.SetParent(null);
            }
            foreach (WheelData wheel in m_rearWheels)
            {
                wheel.joint.enabled = false;
                wheel.wheelController.gameObject.layer = debrisLayer;
                wheel.wheelController.transform.SetParent(null);
            }
            m_frontWheels = new WheelData[0];
            m_rearWheels = new WheelData[0];
        }

        /// <summary>
        /// Null is not ground; a collider with no PropController on itself or a parent is ground;
        /// otherwise the PropController's IsGround decides.
        /// </summary>
        public static bool IsGroundCollider(Collider2D collider)
        {
            bool isGround = false;

            if (collider != null)
            {
                PropController propController = collider.GetComponentInParent<PropController>();
                isGround = propController == null || propController.IsGround;
            }

            return isGround;
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            // The Contains check keeps each collider listed once, even when Unity reports another
            // collision with it.
            if (m_groundCollidersInContact.Contains(collision.collider) == false
                && IsGroundCollider(collision.collider))
            {
                m_groundCollidersInContact.Add(collision.collider);
            }
        }

        public void OnCollisionExit2D(Collision2D collision)
        {
            // Rigidbody2D.IsTouching checks every collider attached to this body, so a collider is
            // dropped only once no part of the chassis touches it.
            if (!RigidBody.IsTouching(collision.collider))
            {
                m_groundCollidersInContact.Remove(collision.collider);
            }
        }
    }
}
