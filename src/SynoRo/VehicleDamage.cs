using UnityEngine;
using System;
using System.Collections.Generic;
using SynoRo;
using Ferr;

namespace SynoRo
{
	[Serializable]
	public class VehicleDamageOverride
	{
		/// <summary>
		/// All parts are scaled by the same factor, mainPartHealth divided by the main part's
		/// initial life.
		/// </summary>
		[Tooltip("The main part's health. The health of the remaining parts are scaled accordingly as well, i.e. if the main part's original health was 200 and you specify 100 here, the other parts are scaled down by 50%.")]
		public float mainPartHealth;

		public ParticleSystem[] damageParticles;
	}

    /// <summary>
    /// Holds the damageable parts of a vehicle, picks the damage level and its particles, and turns
    /// collisions into damage.
    /// </summary>
    public class VehicleDamage : MonoBehaviour
    {
        //
        // Nested classes
        //
		
        [Serializable]
        public struct DamageLevel
        {
            /// <summary>
            /// Levels must be sorted by falling percentage, because the search walks from the last
            /// level toward the current one.
            /// </summary>
            [Tooltip("Damage percentage in the range [0, 1] at which this damage level starts.")]
            public float damagePercentage;
            public ParticleSystem particles;
        }

        public enum DamageSource
        {
            Environment = 0,
            DynamicScenery = 1,
            Bullet = 2,
            Pool = 3
        }
		
		[Serializable]
		public struct ReducedDamageRegion
		{
			public float minAngle;
			public float maxAngle;

			[Tooltip("Percentage of the normal damage. E.g. if it is set to 0.2, the 20% of the normal damage will be applied.")]
			public float damageFactor;
		}

		//
		// Fields
		//
		
		[Tooltip("The life of this part is taken as the life of the vehicle itself.")]
		public DamageablePart m_lifeDeterminedByPart = null;

		[Tooltip("The vehicle this damage belongs to (if any)")]
		public VehicleController m_vehicle;

		/// <summary>
		/// Default angles measured from local up, so 150 to 210 is the region around the bottom,
		/// where damage drops to 20%.
		/// </summary>
		public ReducedDamageRegion m_reducedDamageRegion = new ReducedDamageRegion()
		{
			minAngle = 150.0f,
			maxAngle = 210.0f,
			damageFactor = 0.2f
		};

		public DamageLevel[] m_damageLevels;
        public Transform m_damageParticlesSpawnPoint;

        /// <summary>
        /// -1 means no damage level has been applied yet.
        /// </summary>
        private int m_damageLevel = -1;

        /// <summary>
        /// Kept as a field so removal does not allocate on every hit. Parts are removed after the
        /// loop because Parts cannot be changed while it is being iterated.
        /// </summary>
        private HashSet<DamageablePart> m_partsToBeRemoved;
		private ParticleSystem m_damageParticles = null;

		//
		// Properties
		//
		
		public float Health
		{
			get { return m_lifeDeterminedByPart != null ? m_lifeDeterminedByPart.Life : 0.0f; }
		}
        
        public bool IsDestroyed
        {
            get 
            { 
                return m_lifeDeterminedByPart != null ? 
                    m_lifeDeterminedByPart.IsDestroyed : false;                
            }
        }

		public Rigidbody2D RigidBody { get; private set; }

        public HashSet<DamageablePart> Parts 
        { 
            get; 
            private set; 
        }

        //
        // Methods
        //

		public void Awake()
		{
			RigidBody = GetComponent<Rigidbody2D>();

			var parts = GetComponentsInChildren<DamageablePart>();

			Parts = new HashSet<DamageablePart>();
			foreach (var part in parts) 
            {
                Parts.Add(part);
            }

            m_partsToBeRemoved = new HashSet<DamageablePart>();

            // Levels at or above full health are applied at spawn.
            UpdateDamageLevel();
		}
        
        public void ApplyOverride(VehicleDamageOverride vdo)
        {
            if (m_lifeDeterminedByPart != null)
            {
                // For example, an initial life of 200 and an override of 100 give a factor of 0.5.
                // An initial life of zero would divide by zero.
                float healthFactor = vdo.mainPartHealth / m_lifeDeterminedByPart.InitialLife;

                foreach (var part in Parts)
                {
                    if(part != null)
                        part.ScaleHealth(healthFactor);
                }
            }

            for(int i = 0; i < m_damageLevels.Length; ++i)
            {
                // Any extra override particles are ignored, and levels beyond the override keep
                // their own.
                if(i < vdo.damageParticles.Length)
                {
                    m_damageLevels[i].particles = vdo.damageParticles[i];
                }
                else break;
            }

            // The level shown since Awake is shown again with the override's particles.
            m_damageLevel = -1;
            UpdateDamageLevel();
        }
        	
        public void TakeGlobalDamage(float damageAmount, DamageSource source)
        {
            // Is this vehicle already destroyed?
            bool alreadyDestroyed = m_lifeDeterminedByPart != null && m_lifeDeterminedByPart.IsDestroyed;
                        
            foreach (var part in Parts)
            {
                if (part != null)
                {
                    part.TakeDamage(damageAmount);

                    // The main part is never removed, so Health and IsDestroyed stay readable
                    // after destruction.
                    if (part != m_lifeDeterminedByPart)
                    {
                        // If this part is not valid anymore, remove it
                        if (part == null || part.IsDestroyed)
                        {
							m_partsToBeRemoved.Add(part);
                        }
                    }
                }
            }

            Parts.ExceptWith(m_partsToBeRemoved);
            m_partsToBeRemoved.Clear();
            
            if (!alreadyDestroyed)
            {
                FinishTakeDamage(source);                
            }
        }
        
        public void TakeSpatialDamage(
            Vector3 impactWorldPoint, 
            float damageAtImpactPoint,
            DamageSource source)
        {
            // Is this vehicle already destroyed?
            bool alreadyDestroyed = m_lifeDeterminedByPart != null && m_lifeDeterminedByPart.IsDestroyed;
            
            foreach (var part in Parts)
            {
                if (part != null)
                {
                    part.TakeSpatialDamage(impactWorldPoint, damageAtImpactPoint);

                    if (part != m_lifeDeterminedByPart)
                    {
                        // If this part is not valid anymore, remove it
                        if (part == null || part.IsDestroyed)
                        {
							m_partsToBeRemoved.Add(part);
                        }
                    }
                }
            }

            Parts.ExceptWith(m_partsToBeRemoved);
            m_partsToBeRemoved.Clear();

            if (!alreadyDestroyed)
                FinishTakeDamage(source);
        }

        private void FinishTakeDamage(DamageSource source)
        {
			UpdateDamageLevel();

            bool destroyed = m_lifeDeterminedByPart != null && m_lifeDeterminedByPart.IsDestroyed;

			if (destroyed && m_vehicle != null)
			{
				m_vehicle.Wreck();
			}

            // Reported even when the damage was zero.
            GameController.Instance.VehicleTookDamage.Invoke((int)source);
        }
        
        /// <summary>
        /// Damage levels only ever advance; once the last level is reached this returns at once.
        /// </summary>
        private void UpdateDamageLevel()
        {
            if (m_damageLevels.Length > 0 && 
            m_lifeDeterminedByPart != null && 
            m_damageLevel < m_damageLevels.Length - 1)
			{
                // Remaining life as a fraction, where 1 means full health and 0 means destroyed.
                float damagePercentage = 
                    m_lifeDeterminedByPart.Life / 
                    m_lifeDeterminedByPart.InitialLife;

				// Try to find a damage level that contains this damage percentage
				int newDamageLevel = m_damageLevels.Length - 1;
				// Walks from the worst level down to the first one above the current level whose
				// threshold the life fraction has reached.
				for (; newDamageLevel > m_damageLevel; --newDamageLevel)
                {
					if (damagePercentage <= 
                        m_damageLevels[newDamageLevel].damagePercentage)
                    {
						break;
                    }
                }

                // If this damage level is different from the current, update it
				if (newDamageLevel != m_damageLevel && damagePercentage <= 
                    m_damageLevels[newDamageLevel].damagePercentage)
				{
					// Update the damage particles to reflect the new level
					// Destroy the previous ones

					// If the damage particles prefab was instantiated...
                    if (m_damageParticles != null)
                    {
                        // Destroy the game object containing it
                        Destroy(m_damageParticles.gameObject);
                    }

					// Save the new damage level
					m_damageLevel = newDamageLevel;

					// If the new level has a particle, then instantiate it
					if (m_damageLevels[newDamageLevel].particles != null)
					{
						m_damageParticles = Instantiate(
                            m_damageLevels[newDamageLevel].particles);

                        if(m_damageParticles != null)
						{
							m_damageParticles.transform.SetParent(
                                m_damageParticlesSpawnPoint, false);

							// Position the particles right at the particle 
                            // spawn point, so they can be parented correctly
							m_damageParticles.transform.localPosition = 
                                Vector3.zero;
						}
					}

					// Update all passengers of this vehicle to reflect the new damage level
					if (m_vehicle != null)
					{
						// Passengers get the level index, so their damage skins must line up with
						// m_damageLevels.
						foreach (var kvp in m_vehicle.Seats)
						{
							var seat = kvp.Value;
							if (seat.Passenger != null)
							{
								seat.Passenger.ChangeDamageSkin(m_damageLevel);
							}
						}
					}
				}
			}
		}

		public void OnCollisionEnter2D(Collision2D collision)
		{
			var vehicleDamageDealer = collision.gameObject.GetComponent<VehicleDamageDealer>();

			// If there wasn't a vehicle damage dealer, check if it's from the terrain
			if (vehicleDamageDealer == null)
			{
				if (collision.gameObject.GetComponent<Ferr2DT_PathTerrain>() != null)
				{
					// Terrain without its own damage dealer falls back to the app-wide default.
					vehicleDamageDealer = SynoRoRoot.AppSettings.m_defaultTerrainVehicleDamageDealer;
				}
			}

			if (vehicleDamageDealer != null)
			{	
			    // The collision between this and this vehicle damage dealer is valid! 
				ContactPoint2D[] contacts = collision.contacts;

				// Every contact point deals separate damage, so a collision with several contacts
				// deals more in total.
				for(int i = 0; i < contacts.Length; ++i)
				{			
					ContactPoint2D contact = contacts[i];

					// Compute the velocity that was applied at the contact point
					Vector2 impactVelocity = 
                        GetComponentInChildren<Rigidbody2D>().GetPointVelocity(contact.point) - 
						(collision.rigidbody != null ? 
                            collision.rigidbody.GetPointVelocity(contact.point) : 
                                Vector2.zero);

					// Capping at MaxSpeed keeps the normalized magnitude in 0 to 1.
					Vector2 impactVelocityNorm = impactVelocity;

					// Clamp speed
					if(impactVelocity.magnitude > vehicleDamageDealer.MaxSpeed)
					{
						impactVelocityNorm = impactVelocity.normalized * vehicleDamageDealer.MaxSpeed;
					}

					// Normalize impact velocity
					impactVelocityNorm /= vehicleDamageDealer.MaxSpeed;

					// Compute the damage amount: take into acount the angle of the contact normal vector 
					// with the impact vector - a collision with only a slide produces no damage, for instance
					float damage = vehicleDamageDealer.DamageDealtAtMaxSpeed * Mathf.Abs(
					    Vector2.Dot(impactVelocityNorm, contact.normal));
					
					// Apply reduced damage
					Vector3 contactLocalPoint = transform.InverseTransformPoint(contact.point);
					// Vector3.Angle only returns 0 to 180, so points on the right side are
					// mirrored to 180 to 360 to give a full clockwise angle from local up.
					float contactAngle = Vector3.Angle(Vector3.up, contactLocalPoint);
					if(Mathf.Abs(Vector3.Angle(Vector3.left, contactLocalPoint)) > 90.0f)
					{
						contactAngle = 360.0f - contactAngle;
					}
					if(HYMath.IsAngleWithinRange(contactAngle, 
                        m_reducedDamageRegion.minAngle, 
                        m_reducedDamageRegion.maxAngle))
					{
						damage *= m_reducedDamageRegion.damageFactor;
					}

					TakeSpatialDamage(
                        contact.point, damage, 
                        DamageSource.Environment);
				}
			}
		}
	}
}
