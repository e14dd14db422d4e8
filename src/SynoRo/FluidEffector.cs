/*
 * Changes a rigidbody's behaviour while it is inside a FluidPool. On enter, the pool's non-zero
 * drag values replace the body's, and a submerged particle effect is spawned under the spawn
 * point. On exit, the drag values saved at Awake are restored and the effect is destroyed. During
 * each stay frame, the pool's damage per second is applied to an attached vehicle.
 */
using UnityEngine;

namespace SynoRo
{
    [RequireComponent( typeof( Rigidbody2D ) )]
    public class FluidEffector : MonoBehaviour
    {
        public Transform m_submergedParticlesSpawnPoint;

        private float m_defaultDrag;

        private float m_defaultAngularDrag;

        private VehicleController m_vehicle;

        private ParticleSystem m_submergedParticles;

		public FluidEffector ()
		{
		}
		
        private void Awake()
        {
            Rigidbody2D rbd = GetComponent<Rigidbody2D>();
            m_defaultDrag = rbd.drag;
            m_defaultAngularDrag = rbd.angularDrag;
            m_vehicle = GetComponent<VehicleController>();
        }

        public void OnPoolEnter( FluidPool pool )
        {
            Rigidbody2D rbd = GetComponent<Rigidbody2D>();
            // A pool value of zero leaves the body's current drag as it is.
            if ( pool.m_drag != 0 )
            {
                rbd.drag = pool.m_drag;
            }
            if ( pool.m_angularDrag != 0 )
            {
                rbd.angularDrag = pool.m_angularDrag;
            }
            // The null check on m_submergedParticles keeps a second enter from adding another
            // effect while one exists.
            if ( m_submergedParticles == null && m_submergedParticlesSpawnPoint != null && pool.m_particlesWhenSubmerged != null )
            {
                m_submergedParticles = Instantiate<ParticleSystem>( pool.ParticlesWhenSubmerged );
                if ( m_submergedParticles != null )
                {
                    m_submergedParticles.transform.SetParent( m_submergedParticlesSpawnPoint , false );
                    m_submergedParticles.transform.localPosition = Vector3.zero;
                }
            }
        }

        public void OnPoolExit( FluidPool pool )
        {
            // Restores both saved values on every exit, even when the pool did not change them.
            Rigidbody2D rbd = GetComponent<Rigidbody2D>();
            rbd.drag = m_defaultDrag;
            rbd.angularDrag = m_defaultAngularDrag;
            if ( m_submergedParticles != null )
            {
                Destroy( m_submergedParticles.gameObject );
            }
        }

        public void OnPoolStay( FluidPool pool )
        {
            if ( m_vehicle != null )
            {
                // Scaling by Time.deltaTime turns the per-second rate into this frame's share: 10
                // per second over a 0.02 s frame deals 0.2.
                m_vehicle.VehicleDamage.TakeGlobalDamage( pool.m_damagePerSecond * Time.deltaTime , pool.DamageSourceFromUsage );
            }
        }
    }
}
