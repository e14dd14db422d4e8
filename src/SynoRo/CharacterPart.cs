/*
 * Makes this object follow a pair of particles. It sits at the joint particle and is rotated so
 * its local up axis points toward the end particle, then turned by a fixed z offset in degrees. It
 * also runs in edit mode, and the offset vector is rebuilt on Awake and whenever inspector values
 * change.
 */
using UnityEngine;
using FENVEVEX.ParticlePhysics;

namespace SynoRo
{
    [ExecuteInEditMode]
    public class CharacterPart : MonoBehaviour  
    {
        [SerializeField]
        private PPParticle jointParticle = null;
        [SerializeField]
        private PPParticle endParticle;

        [Tooltip( "Offset in degrees" )]
        [SerializeField]
        private float rotationOffset = 0f;
        private Vector3 cachedOffset;

        private void Awake()
        {
            CacheOffset();
        }

        private void OnValidate()
        {
            CacheOffset();
        }

        private void CacheOffset()
        {
            cachedOffset = new Vector3( 0 , 0 , rotationOffset );
        }

        void Update()
        {
            // In the editor, a missing particle reference skips the update instead of throwing;
            // outside the editor both references must be set.
            if ( Application.isEditor )
            {
                if ( jointParticle == null || endParticle == null )
                {
                    return;
                }
            }

            transform.position = jointParticle.transform.position;
            Vector3 p = ( endParticle.transform.position - jointParticle.transform.position ).normalized;
            // When the direction points almost straight down, FromToRotation from up has no
            // well-defined axis, so a fixed z rotation is used instead.
            if ( p.y < -0.999999f )
            {
                transform.rotation = Quaternion.Euler( 0 , 0 , 180.3f );
            }
            else
            {
                transform.rotation = Quaternion.FromToRotation( Vector3.up , p );
            }
            transform.Rotate( cachedOffset );
        }
    }
}
