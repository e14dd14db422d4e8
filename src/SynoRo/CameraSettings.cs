using UnityEngine;
using System;

namespace SynoRo
{
    /// <summary>
    /// Camera tuning asset: zoom notches, target lock position and turbo mode behaviour.
    /// </summary>
    public class CameraSettings : ScriptableObject
    {
        /// <summary>
        /// Each notch pairs a speed with a zoom value.
        /// </summary>
        public ZoomNotch[] zoomNotches;
        
        /// <summary>
        /// In the range [0, 1].
        /// </summary>
        [Tooltip( "In the range [0, 1]." )]
        public float zoomHardness = 0.1f;
        
        /// <summary>
        /// The target will be locked at this position. It is in viewport space, 
        /// with (0,0) being the bottom-left corner and (1,1) the top-right corner.
        /// </summary>
        [Tooltip( "The target will be locked at this position. It is in viewport space, with (0,0) being the bottom-left corner and (1,1) the top-right corner." )]
        public Vector2 targetLockViewportPosition = new Vector2( 0.2f , 0.5f );

        /// <summary>
        /// Defaults used when the asset is created; values set in the inspector replace them.
        /// </summary>
        public TurboMode m_turboMode = new TurboMode()
        {
            transitionSpeed = 0.5f,
            transitionAcceleration = 1f,
            multiplierWhileBraking = 2f,
            viewportPosition = 0.7f,
            freezeAfterTimeInMidAir = 0.1f
        };

        [Serializable]
        public struct TurboMode
        {
            /// <summary>
            /// How fast the camera will move towards the viewport position (in viewport units per seconds).
            /// </summary>
            [Tooltip( "How fast the camera will move towards the viewport position (in viewport units per seconds)." )]
            public float transitionSpeed;

            /// <summary>
            /// How fast the camera will reach Transition Speed when starting to move towards the viewport position.
            /// </summary>
            [Tooltip( "How fast the camera will reach Transition Speed when starting to move towards the viewport position." )]
            public float transitionAcceleration;

            /// <summary>
            /// How much faster should the camera move and accelerate while braking.
            /// </summary>
            [Tooltip( "How much faster should the camera move and accelerate while braking." )]
            public float multiplierWhileBraking;

            /// <summary>
            /// Viewport position the camera moves towards in turbo mode, with transitionSpeed and
            /// transitionAcceleration controlling the motion.
            /// </summary>
            public float viewportPosition;

            /// <summary>
            /// In seconds. Use this to prevent the camera from freezing over small bumps.
            /// </summary>
            [Tooltip( "In seconds. Use this to prevent the camera from freezing over small bumps." )]
            public float freezeAfterTimeInMidAir;
        }

        [Serializable]
        public struct ZoomNotch
        {
            public float speed;
            public float zoom;
        }
    }
}
