/*
 * Runs one vehicle. Awake caches the sibling physics, input, damage and audio components, indexes
 * the seats by role, fills the fuel and makes this object the listener of every child Hitable.
 * Each physics step drains fuel unless the vehicle is wrecked, in cinematic mode or fuel use is
 * switched off in user settings, and it also derives a velocity in camera viewport space. Trigger
 * contacts send instant death, item pickups and finish-line crossings to GameController. Only the
 * player vehicle gains anything from a pickup. Bullet hits go to VehicleDamage, which calls Wreck
 * once the part that sets the vehicle's life is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using SynoRo.Gui;
using static SynoRo.UIEvents;

namespace SynoRo
{
    public class VehicleController : BaseCharacterController
    {
        //
        // Nested types
        //

        public enum PointOfInterest
        {
            None = -1,
            /// <summary>
            /// These values are used directly as indices into m_pointsOfInterest, so the inspector
            /// array must list the transforms in the order Front, Center, Back, GoodLanding.
            /// </summary>
            Front = 0,
            Center = 1,
            Back = 2,
            GoodLanding = 3
        }


        //
        // Fields
        //

        [SerializeField]
        private Seat[] m_seats = null;

        /// <summary>
        /// FixedUpdate drains this by the step time, so 20 means twenty seconds of counted driving.
        /// </summary>
        [Tooltip("Fuel capacity, in seconds.")]
        public float m_fuelCapacity = 20.0f;

        /// <summary>
        /// Keeps assets that were saved under the old field name bound to this field.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("PointsOfInterest")]
        public Transform[] m_pointsOfInterest = null;
        public GameObject m_fenderObject = null;
        public PhysicsMaterial2D m_wreckedFenderMaterial = null;

        /// <summary>
        /// Stays within 0 to m_fuelCapacity, because the drain in FixedUpdate clamps it at zero and
        /// RefillFuel resets it to full.
        /// </summary>
        private float m_remainingFuel = 0.0f;

        private bool m_cinematicModeEnabled = false;
        private Bounds m_localBounds;

        /// <summary>
        /// Viewport coordinates run from 0 to 1 across the screen, so the derived velocity is in
        /// screen fractions per second.
        /// </summary>
        private Vector3 m_oldPositionVS;
        private Vector3 m_velocityVS;


        //
        // Properties
        //

        public Dictionary<SeatRole, Seat> Seats { get; private set; }

        public float RemainingFuel
        {
            get { return m_remainingFuel; }
        }

        public bool IsOutOfFuel
        {
            get { return m_remainingFuel <= 0.0f; }
        }

        public VehiclePhysics VehiclePhysics { get; private set; }
        public VehicleInput VehicleInput { get; private set; }
        public VehicleDamage VehicleDamage { get; private set; }
        public VehicleAudio VehicleAudio { get; private set; }

        public bool CinematicModeEnabled
        {
            get { return m_cinematicModeEnabled; }

            set
            {
                // Assigning the current value again does nothing, so it cannot turn input back on
                // by accident.
                if (value != m_cinematicModeEnabled)
                {
                    m_cinematicModeEnabled = value;
                    
			        // Input comes back only while the game status is Playing, so leaving cinematic
			        // mode during any other status keeps the controls off.
			        VehicleInput.InputEnabled = GameController.Instance.gameStatus == GameController.GameStatus.Playing
					        && !m_cinematicModeEnabled;

                    VehiclePhysics.CinematicModeEnabled = m_cinematicModeEnabled;
                }
            }
        }

        public Vector2 CinematicModeVelocity
        {
            get { return VehiclePhysics.CinematicModeVelocity; }
            set { VehiclePhysics.CinematicModeVelocity = value; }
        }

        /// <summary>
        /// This is the world-space box of the parts shifted by the position when it was last
        /// computed. Rotation and scale are not undone, so it only matches the orientation at that
        /// moment.
        /// </summary>
        public Bounds LocalBounds
        {
            get { return m_localBounds; }
        }

        public bool IsWrecked { get; private set; }

        /// <summary>
        /// Measured in viewport units per second and refreshed on every FixedUpdate.
        /// </summary>
        public override Vector3 VelocityVS
        {
            get { return m_velocityVS; }
        }

        //
        // Methods
        //

        public void Awake()
        {
            // Any of these can be null if the component is absent. Start guards VehicleDamage, but
            // the other methods use the remaining components without a check.
            VehiclePhysics = GetComponent<VehiclePhysics>();
            VehicleInput = GetComponent<VehicleInput>();
            VehicleDamage = GetComponent<VehicleDamage>();
            VehicleAudio = GetComponent<VehicleAudio>();

            Seats = new Dictionary<SeatRole, Seat>();

            // m_seats must be set in the inspector. If two seats share a role, the later one
            // replaces the earlier in the dictionary.
            foreach (var seat in m_seats)
            {
                Seats[seat.SeatRole] = seat;
            }

            RefillFuel();

            // Ensure that all the vehicle's hitables' listener is this
            var hitables = GetComponentsInChildren<Hitable>();
            // Hits on any child collider therefore arrive in OnHitableTookHit.
            for (int i = 0; i < hitables.Length; i++)
                hitables[i].Listener = this;
        }

        public void Start()
        {
            // Seeds the previous position so the first FixedUpdate measures a real step instead of
            // a jump from the origin. The GameController camera must already exist at this point.
            m_oldPositionVS = GameController.Instance.Camera.Camera.WorldToViewportPoint(transform.position);

            if (VehicleDamage != null)
            {
                CalculateLocalBounds();
            }
        }

		public void FixedUpdate()
		{
			if (!IsWrecked && !m_cinematicModeEnabled && UserSettings.m_outOfFuelEnabled) {
				// For example, with a 0.02 s fixed step, 20 seconds of fuel lasts 1000 steps. The
				// clamp keeps the value at zero, and IsOutOfFuel reads that as empty.
				m_remainingFuel = Mathf.Max(m_remainingFuel - Time.deltaTime, 0.0f);
			}

            FollowCamera cam = GameController.Instance.Camera;

            Vector3 newPositionVS = cam.Camera.WorldToViewportPoint(transform.position);
            // For example, moving from viewport x 0.50 to 0.51 over 0.02 s gives 0.5 screen widths
            // per second.
            m_velocityVS = (newPositionVS - m_oldPositionVS) / Time.deltaTime;
            m_oldPositionVS = newPositionVS;
		}

        /// <summary>
        /// Merges the world bounds of every damageable part that has a renderer into one box. If no
        /// part qualifies, min and max stay at zero and the result is a zero-size box at minus the
        /// position.
        /// </summary>
        void CalculateLocalBounds()
        {
            bool firstTime = true;
            Vector3 min = Vector3.zero, max = Vector3.zero;

            foreach (var part in VehicleDamage.Parts)
            {
                Renderer renderer = part.GetComponent<Renderer>();

                if (renderer != null)
                {
                    // Ignore renderers with no sprite
                    var sr = renderer as SpriteRenderer;
                    // A sprite renderer with no sprite would add empty bounds at its own position
                    // and stretch the box.
                    if (sr != null && sr.sprite == null)
                        continue;

                    if (firstTime)
                    {
                        min = renderer.bounds.min;
                        max = renderer.bounds.max;
                        firstTime = false;
                    }
                    else
                    {
                        min = Vector3.Min(min, renderer.bounds.min);
                        max = Vector3.Max(max, renderer.bounds.max);
                    }
                }
            }

            // Transform these points into local space
            m_localBounds = new Bounds();
            // Only the position is subtracted, which shifts the box without converting it to a
            // true local frame.
            m_localBounds.SetMinMax(min - transform.position, max - transform.position);
        }

        /// <summary>
        /// Looks up replacement sprites by the game object name of each body part and each wheel.
        /// Any part the skin has no entry for keeps its current sprite. The method must run after
        /// Awake, because it reads VehicleDamage.Parts.
        /// </summary>
        public void ChangeSkin(VehicleSkin skin)
        {
            // Change the body's part sprites
            foreach (var part in VehicleDamage.Parts)
            {
                var spriteRenderer = part.GetComponent<SpriteRenderer>();

                Sprite partSprite;
                if (spriteRenderer != null && skin.FindPartSprite(part.gameObject.name, out partSprite))
                {
                    spriteRenderer.sprite = partSprite;
                }
            }

            // Change the front wheels' sprites
            foreach (var wheelSetup in VehiclePhysics.m_frontWheelSetups)
            {
                // Front and rear wheels go through the same name lookup on the skin's wheel table.
                var spriteRenderer = wheelSetup.wheelController.GetComponent<SpriteRenderer>();

                Sprite partSprite;
                if(spriteRenderer != null && skin.FindWheelSprite(wheelSetup.wheelController.gameObject.name, out partSprite))
                {
                    spriteRenderer.sprite = partSprite;
                }
            }

            // Change the rear wheels' sprites
            foreach (var wheelSetup in VehiclePhysics.m_rearWheelSetups)
            {
                var spriteRenderer = wheelSetup.wheelController.GetComponent<SpriteRenderer>();

                Sprite partSprite;
                if(spriteRenderer != null && skin.FindWheelSprite(wheelSetup.wheelController.gameObject.name, out partSprite))
                {
                    spriteRenderer.sprite = partSprite;
                }
            }

            // Update the points of interest, to fit the new sprites
            if (skin.pointOfInterestOffsets != null)
            {
                foreach (var poiOffset in skin.pointOfInterestOffsets)
                {
                    // Each offset is added to the current position, so applying a skin twice
                    // shifts the points twice.
                    var poiTransform = m_pointsOfInterest[(int)poiOffset.pointOfInterest];

                    if (poiTransform != null)
                    {
                        poiTransform.position += (Vector3)poiOffset.offset;
                    }
                }
            }

            // The new sprites can have different sizes, so the bounds are rebuilt from the
            // renderers.
            CalculateLocalBounds();
        }

        public void RefillFuel()
        {
            m_remainingFuel = m_fuelCapacity;
        }

        public void Wreck()
        {
            // Setting this stops the fuel drain in FixedUpdate.
            IsWrecked = true;
            VehicleInput.InputEnabled = false;

            // Eject all the players, if any
            foreach (var kvp in Seats)
            {
                var seat = kvp.Value;
                seat.Eject();
            }

            // Let all wheels fly away
            VehiclePhysics.LetWheelsLoose();

            // The fender's colliders switch material only when both the fender object and the
            // wrecked material are assigned.
            if (m_fenderObject != null && m_wreckedFenderMaterial != null)
            {
                var fenderColliders = m_fenderObject.GetComponents<Collider2D>();

                foreach (var collider2D in fenderColliders)
                {
                    collider2D.sharedMaterial = m_wreckedFenderMaterial;
                }
            }

            VehicleAudio.OnWrecked();
        }

        public Transform GetPointOfInterest(PointOfInterest pointOfInterest)
        {
            return m_pointsOfInterest[(int)pointOfInterest];
        }


        /// <summary>
        /// Instant death is checked first and returns early, so a collider tagged that way is never
        /// treated as an item or a finish line.
        /// </summary>
        public void OnTriggerEnter2D(Collider2D otherCollider)
        {
            // If this vehicle entered an instant death trigger, notify GameController
            if (otherCollider.gameObject.CompareTag("Instant Death"))
            {
                GameController.Instance.NotifyEnteredInstantDeathTrigger();
                return;
            }

            var itemController = otherCollider.gameObject.GetComponent<ItemController>();

            if (itemController != null)
            {
                // If it is a coin...
                if(itemController.ItemType == ItemType.Coin)
                {
                    var coinController = otherCollider.gameObject.GetComponent<CoinController>();
                    
                    // If this is the player vehicle, count then indicate that this coin has been collected 
                    if (this == GameController.Instance.PlayerVehicleController)
                    {
                        // Increase the number of coins the player has
                        GameController.Instance.NumCoinsCollected += coinController.Value;

                        // Notify listeners that the number of coins has changed
                        HUDEvents.GameCoinsChange.Invoke(
                            GameController.Instance.NumCoinsCollected.ToString());

                        coinController.Collect();
                    }
                }
                else if(itemController.ItemType == ItemType.Fuel)
                {
                    var fuelController = otherCollider.gameObject.GetComponent<FuelController>();

                    // If this is the player vehicle, refill then indicate that this fuel has been collected
                    if (this == GameController.Instance.PlayerVehicleController)
                    {
                        // Notify the game controller that this vehicle collected fuel 
                        GameController.Instance.FuelCollected.Invoke(m_remainingFuel);
                        
                        RefillFuel();
                        fuelController.Collect();
                    }
                }
                else if(itemController.ItemType == ItemType.Turbo)
                {
                    var turboController = otherCollider.gameObject.GetComponent<TurboController>();

                    // If this is the player vehicle, refill then indicate that this turbo has been collected
                    if (this == GameController.Instance.PlayerVehicleController)
                    {
                        // Notify the game controller that this vehicle collected turbo 
						GameController.Instance.TurboCollected.Invoke();

                        VehiclePhysics.RefillTurbo();
                        turboController.Collect();
                    }
                }

                // Turning off the item's trigger stops it from firing again before the item's
                // Collect behaviour finishes.
                otherCollider.enabled = false;
            }
            else
            {
                // The finish line is checked only when the collider is not an item.
                var finishLineController = otherCollider.gameObject.GetComponent<FinishLineController>();

                if (finishLineController != null)
                {
                    if (this == GameController.Instance.PlayerVehicleController)
                    {
                        GameController.Instance.NotifyFinishLineCrossed(finishLineController);
                    }
                }
            }
        }

        /// <summary>
        /// When user settings turn off player damage, the hit still goes through TakeSpatialDamage
        /// with zero damage. The damage event and the bullet sound therefore still happen.
        /// </summary>
        public override void OnHitableTookHit(Hitable hitable, float damage)
        {
            if (VehicleDamage != null)
            {
                float damageToApply = UserSettings.m_playerTakesDamage ? damage : 0.0f;

                // The hit object's position is used as the impact point, so parts nearer to it
                // receive more of the spatial damage.
                VehicleDamage.TakeSpatialDamage(
                    hitable.transform.position,
                    damageToApply,
                    VehicleDamage.DamageSource.Bullet);

                VehicleAudio.OnBulletHit();
            }
        }

        public void AddParticleSystemAtSpecificPoint(GameObject ps, PointOfInterest point)
        {
            Transform pointTransform = GetPointOfInterest(point);

            // Passing false keeps the effect's local position and rotation, so it sits relative to
            // the point instead of keeping its world placement.
            ps.transform.SetParent(pointTransform, false); 
        }
    }
}
