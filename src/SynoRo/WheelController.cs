using UnityEngine;
using System.Collections.Generic;

namespace SynoRo
{
    /// <summary>
    /// One wheel of a vehicle, on a GameObject with its own Rigidbody2D and CircleCollider2D. It
    /// keeps the ground it touches from its own collision messages and shows the skid particles
    /// of the owning VehiclePhysics while its tyre slips on the ground.
    /// </summary>
    public class WheelController : MonoBehaviour
    {
        /// <summary>
        /// Set by VehiclePhysics.Awake.
        /// </summary>
        public VehiclePhysics OwningVehiclePhysics { get; set; }

        public Rigidbody2D RigidBody { get; private set; }

        public bool Grounded
        {
            get { return m_groundCollidersInContact.Count > 0; }
        }

        /// <summary>
        /// In world units, so the scale of the vehicle is included.
        /// </summary>
        public float Radius
        {
            get { return m_circleCollider.radius * Mathf.Abs(transform.lossyScale.x); }
        }

        /// <summary>
        /// World point of the first contact of the last ground collision; kept after the wheel
        /// leaves the ground.
        /// </summary>
        public Vector2 ContactPointOfLastCollision { get; private set; }

        private CircleCollider2D m_circleCollider;
        private List<Collider2D> m_groundCollidersInContact = new List<Collider2D>();
        private ParticleSystem m_skidParticles;
        private float m_skidParticlesMaxEmissionRate;

        public void Awake()
        {
            RigidBody = GetComponent<Rigidbody2D>();
            m_circleCollider = GetComponent<CircleCollider2D>();
        }

        public void Update()
        {
            // Destroyed or disabled colliders send no exit message, so they are dropped here.
            m_groundCollidersInContact.RemoveAll((Collider2D a) => { return a == null || a.isActiveAndEnabled == false; });
        }

        /// <summary>
        /// Called by VehiclePhysics every fixed step. The particles are created the first time the
        /// wheel skids and then follow its contact point; their emission rate grows from nothing
        /// at m_minRelativeSpeed to the prefab's rate at m_maxRelativeSpeed.
        /// </summary>
        public void UpdateSkiddingEffects()
        {
            VehiclePhysics.SkiddingEffects settings = OwningVehiclePhysics.m_skiddingEffects;
            if (settings.particles == null)
            {
                return;
            }

            // The tyre's surface speed against the speed the wheel travels along the vehicle. A
            // wheel rolling to the right spins clockwise, that is with a negative angular velocity.
            float travelSpeed = Vector2.Dot(RigidBody.velocity, OwningVehiclePhysics.transform.right);
            float surfaceSpeed = -RigidBody.angularVelocity * Mathf.Deg2Rad * Radius;
            float relativeSpeed = Mathf.Abs(surfaceSpeed - travelSpeed);
            bool skidding = Grounded && relativeSpeed > settings.m_minRelativeSpeed;

            if (skidding && m_skidParticles == null)
            {
                m_skidParticles = Instantiate(settings.particles);
                m_skidParticles.transform.SetParent(transform, false);
                m_skidParticlesMaxEmissionRate = m_skidParticles.emissionRate;
            }

            if (m_skidParticles != null)
            {
                ParticleSystem.EmissionModule emission = m_skidParticles.emission;
                emission.enabled = skidding;
                if (skidding)
                {
                    m_skidParticles.transform.position = new Vector3(ContactPointOfLastCollision.x, ContactPointOfLastCollision.y, transform.position.z);
                    m_skidParticles.emissionRate = m_skidParticlesMaxEmissionRate * Mathf.InverseLerp(settings.m_minRelativeSpeed, settings.m_maxRelativeSpeed, relativeSpeed);
                }
            }
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            OnGroundContact(collision);
        }

        public void OnCollisionStay2D(Collision2D collision)
        {
            OnGroundContact(collision);
        }

        public void OnCollisionExit2D(Collision2D collision)
        {
            m_groundCollidersInContact.Remove(collision.collider);
        }

        private void OnGroundContact(Collision2D collision)
        {
            if (VehiclePhysics.IsGroundCollider(collision.collider))
            {
                // The Contains check keeps each collider in the list once.
                if (m_groundCollidersInContact.Contains(collision.collider) == false)
                {
                    m_groundCollidersInContact.Add(collision.collider);
                }
                ContactPointOfLastCollision = collision.contacts[0].point;
            }
        }
    }
}
