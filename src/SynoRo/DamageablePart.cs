using UnityEngine;

namespace SynoRo
{
    /// <summary>
    /// Part with its own life that can break off into free physics when destroyed.
    /// </summary>
    public class DamageablePart : MonoBehaviour
    {
        public float m_radius;

        /// <summary>
        /// The life of a damageable part when it is newly created.
        /// </summary>
        public float m_life;

        public float Life
        {
            get
            {
                return m_life;
            }
        }

        public bool IsDestroyed
        {
            get { return m_life <= 0; }
        }

        public float InitialLife
        {
            get { return m_initialLife; }
        }

        public bool m_detachWhenDestroyed = true;

        private float m_initialLife;

        private Rigidbody2D m_rigidBody;

        /// <summary>
        /// Physics stays off until the part detaches, so it moves with its parent.
        /// </summary>
        public void Awake()
        {
            m_rigidBody = GetComponent<Rigidbody2D>();
            // m_life as set in the inspector becomes the initial life.
            m_initialLife = m_life;
            SetPhysicsEnabled( false );
        }

        /// <summary>
        /// Transform the life of a damageable part by the given scale (idefined
        /// in between 0 and 1).
        /// </summary>
        /// <param name="scale">
        /// The new life, in  percentage of the old one.
        /// </param>
        public void ScaleHealth( float scale )
        {
            // Both values are scaled so the life ratio is kept; a scale of 0.5 turns 10 of 20 into
            // 5 of 10.
            m_initialLife *= scale;
            m_life *= scale;
        }

        /// <summary>
        /// Triggers the damages.
        /// </summary>
        /// <param name="damageAmount">
        /// The amount of damage to apply.
        /// </param>
        public void TakeDamage( float damageAmount )
        {
            m_life -= damageAmount;
            if ( m_life <= 0 )
            {
                // Clamped so Life never goes below zero. Every hit at zero or below runs this
                // branch again and detaches again.
                m_life = 0;
                if ( m_detachWhenDestroyed )
                {
                    Detach();
                }
            }
        }

        /// <summary>
        /// Triggers the damages, decreasing with the distance from the impact point.
        /// </summary>
        /// <param name="damageAtImpactPoint">
        /// The amount of damage to apply at the impact point.
        /// </param>
        public void TakeSpatialDamage( Vector3 impactWorldPoint , float damageAtImpactPoint )
        {
            Vector3 worldPoint = impactWorldPoint;
            // Distance is measured in the XY plane only, so depth differences do not weaken
            // damage.
            worldPoint.z = 0;
            Vector3 pos = transform.position;
            pos.z = 0;
            float distanceFromImpactPoint = ( worldPoint - pos ).magnitude;
            if ( distanceFromImpactPoint < m_radius )
            {
                // Falls off linearly to zero at the radius: radius 2, distance 0.5 and damage 8
                // give 6. A radius of 0 never deals damage.
                float damageAmount = damageAtImpactPoint * ( 1 - distanceFromImpactPoint / m_radius );
                TakeDamage( damageAmount );
            }
        }

        private void SetPhysicsEnabled( bool enabled )
        {
            if ( m_rigidBody != null )
            {
                m_rigidBody.simulated = enabled;
                if ( enabled )
                {
                    m_rigidBody.WakeUp();
                }
            }
        }

        /// <summary>
        /// Unparents the part and hands it to physics with its parent body's motion.
        /// </summary>
        private void Detach()
        {
            // Looked up before unparenting, since afterwards the part has no parent.
            Rigidbody2D oldRigidBody = transform.parent != null ? transform.parent.GetComponentInParent<Rigidbody2D>() : null;
            transform.SetParent( null , true );
            // Without a body the part just stays where it came off.
            if ( m_rigidBody == null )
            {
                return;
            }
            // The body is synced to the transform before enabling physics so it does not jump.
            m_rigidBody.position = transform.position;
            m_rigidBody.rotation = transform.eulerAngles.z;
            SetPhysicsEnabled( true );
            if ( oldRigidBody != null )
            {
                // Inheriting the parent's velocity makes the part fly on instead of stopping in
                // mid air.
                m_rigidBody.velocity = oldRigidBody.velocity;
                m_rigidBody.angularVelocity = oldRigidBody.angularVelocity;
            }
        }
    }
}
