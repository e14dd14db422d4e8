/*
 * Drives an animator-based enemy. Its health comes from a HealthDefinition found under a
 * loader-decorated name, every child Hitable reports its hits here, and the enemy is registered
 * with the GameController from Start until OnDestroy. Each LateUpdate it measures its
 * viewport-space velocity from how the animator's transform moved. A hit plays the Hit trigger,
 * and the first hit that takes health to zero or below plays Dead and raises EnemyKilled instead.
 * Die, called later, destroys the object and drops an item only if the enemy was killed.
 */
using UnityEngine;

namespace SynoRo
{
    [RequireComponent( typeof( Animator ) )]
    public class EnemyController : BaseCharacterController
    {
        public static int ExitPath = -1;

        public string m_healthDefinitionName;

        private HealthDefinition m_healthDefinition;

        private static int PATH_ANIMATION_PARAMETER_HASH = Animator.StringToHash( "Path" );
        private static int HIT_ANIMATION_PARAMETER_HASH = Animator.StringToHash( "Hit" );
        private static int DEAD_ANIMATION_PARAMETER_HASH = Animator.StringToHash( "Dead" );

        private Animator m_animator;
        private float m_health;

        private bool m_bDead = false;

        private Vector3 m_oldPositionVS;
        private Vector3 m_velocityVS;

        public override Vector3 VelocityVS
        {
            get
            {
                return m_velocityVS;
            }
        }


        /// <summary>
        /// Stored in the animator's integer parameter, so reads and writes go straight through the
        /// Animator.
        /// </summary>
        public int Path
        {
            get
            {
                return m_animator.GetInteger( PATH_ANIMATION_PARAMETER_HASH );
            }

            set
            {
                m_animator.SetInteger( PATH_ANIMATION_PARAMETER_HASH , value );
            }
        }

        public void Awake()
        {
            m_animator = GetComponent<Animator>();
            m_animator.transform.localPosition = new Vector3( 0f , 10000f );
            m_healthDefinition = HealthDefinitionManager.FindDefinition( SynoRoRoot.Loader.DecorateDefinitionName( m_healthDefinitionName ) );
            m_health = m_healthDefinition.Health;
            Hitable[] hitables = GetComponentsInChildren<Hitable>();
            for ( int i = 0; i < hitables.Length; ++i )
            {
                hitables[i].Listener = this;
            }
        }

        public void Start()
        {
            FollowCamera camera = GameController.Instance.Camera;
            // Seeds the previous position so the first LateUpdate measures movement from here
            // rather than from the origin.
            m_oldPositionVS = camera.Camera.WorldToViewportPoint( m_animator.transform.position );
            GameController.Instance.RegisterEnemy( this );
        }

        public void OnDestroy()
        {
            GameController.Instance.UnregisterEnemy( this );
        }

        public void LateUpdate()
        {
            FollowCamera camera = GameController.Instance.Camera;
            Vector3 positionVS = camera.Camera.WorldToViewportPoint( m_animator.transform.position );
            // x and y are viewport units per second: moving 0.01 across the screen in a 0.02 s
            // frame gives 0.5. z is camera distance in world units, so it gives a world-unit rate.
            m_velocityVS = ( positionVS - m_oldPositionVS ) / Time.deltaTime;
            m_oldPositionVS = positionVS;
        }

        public override void OnHitableTookHit( Hitable hitable , float damage )
        {
            // With the enemies-take-damage setting off, a hit still plays the Hit trigger while
            // health stays above zero, but health never drops.
            float effectiveDamage = UserSettings.m_enemiesTakeDamage ? damage : 0.0f;
            m_health -= effectiveDamage;
            if ( m_health <= 0f )
            {
                // Makes the death trigger and EnemyKilled fire only once, even when more hits
                // arrive at zero health.
                if ( !m_bDead )
                {
                    m_bDead = true;
                    m_animator.SetTrigger( DEAD_ANIMATION_PARAMETER_HASH );
                    GameController.Instance.EnemyKilled.Invoke();
                }
            }
            else
            {
                m_animator.SetTrigger( HIT_ANIMATION_PARAMETER_HASH );
            }
        }

        /// <summary>
        /// Unity defers Destroy until the end of the frame, so transform.position is still valid
        /// for placing the dropped item.
        /// </summary>
        public void Die()
        {
            Destroy( gameObject );
            if ( m_bDead )
            {
                GameController.Instance.CreateDroppableItem( transform.position );
            }
        }

    }
}
