//
// Unidad de Carrera Oficial - Version 2.0
//

using UnityEngine;

namespace SynoRo
{
    /// <summary>
    /// Drives vehicle sounds. The engine pitch follows the physics every frame, and gameplay code
    /// calls the On methods for one-shot effects and the turbo loop.
    /// </summary>
    public class VehicleAudio : MonoBehaviour
    {
        /// <summary>
        /// minPitch and maxPitch bound the engine pitch; m_engine defaults to 1 and 2.
        /// </summary>
        [System.Serializable]
        public struct Engine
        {
            public AudioSource audioSource;
            public float minPitch;
            public float maxPitch;
        }

        [System.Serializable]
        public struct Turbo
        {
            public AudioSource audioSource;
            public AudioClip turboEndSound;
        }

        public VehiclePhysics VehiclePhysics { get; private set; }
        public AudioSource m_oneShotAudioSource;
        public Engine m_engine = new Engine() { audioSource = null, minPitch = 1.0f, maxPitch = 2.0f };
        public AudioClip m_goodLandingAudio;
        public Turbo m_turbo = new Turbo() { audioSource = null, turboEndSound = null };
        public AudioClip m_vehicleDestroyedAudio;
        public AudioClip m_vehicleHitAudio;

        public void Awake()
        {
            // VehiclePhysics must be on the same GameObject, since DoEngineAudio reads it every
            // frame.
            VehiclePhysics = GetComponent<VehiclePhysics>();
        }

        public void LateUpdate()
        {
            // Running in LateUpdate picks up the factors after this frame's Update calls.
            DoEngineAudio();
        }

        public void ApplyOverride(VehicleAudioOverride vao)
        {
            // Requires an engine audio source, since its clip is replaced directly.
            m_engine.audioSource.clip = vao.m_engineAudioClip;
            m_vehicleHitAudio = vao.m_vehicleHitAudioClip;
        }

        private void DoEngineAudio()
        {
            if (m_engine.audioSource != null)
            {
                // Uses the largest of the forward, backward and turbo factors. Lerp clamps to
                // 0..1, so with the default range a factor of 0.5 gives pitch 1.5, and anything
                // above 1 stays at 2.
                float progressiveAccelerationFactor = Mathf.Max(new float[]
                {
                VehiclePhysics.CurrentProgressiveAccelerationFactor,
                VehiclePhysics.CurrentProgressiveBackwardsFactor,
                VehiclePhysics.CurrentProgressiveTurboFactor
                });
                m_engine.audioSource.pitch = Mathf.Lerp(m_engine.minPitch, m_engine.maxPitch, progressiveAccelerationFactor);
            }
        }

        public void OnGoodLanding()
        {
            if (m_engine.audioSource != null && m_goodLandingAudio != null)
            {
                m_oneShotAudioSource.PlayOneShot(m_goodLandingAudio);
            }
        }

        public void OnTurboOn()
        {
            if (m_turbo.audioSource != null)
            {
                m_turbo.audioSource.Play();
            }
        }

        public void OnTurboOff()
        {
            if (m_turbo.audioSource != null)
            {
                m_turbo.audioSource.Stop();
            }

            // The end sound plays after the loop stops. The clip test uses Unity's object-to-bool
            // conversion, which is false when the clip is unassigned.
            if (m_turbo.audioSource != null && m_oneShotAudioSource != null && m_turbo.turboEndSound)
            {
                m_oneShotAudioSource.PlayOneShot(m_turbo.turboEndSound);
            }
        }

        public void OnWrecked()
        {
            // Both loops stop before the destruction sound, so it is heard alone.
            if (m_turbo.audioSource != null)
            {
                m_turbo.audioSource.Stop();
            }

            if (m_engine.audioSource != null)
            {
                m_engine.audioSource.Stop();
            }

            if (m_vehicleDestroyedAudio != null)
            {
                m_oneShotAudioSource.PlayOneShot(m_vehicleDestroyedAudio);
            }
        }

        public void OnBulletHit()
        {
            if (m_vehicleHitAudio != null)
            {
                m_oneShotAudioSource.PlayOneShot(m_vehicleHitAudio);
            }
        }
    }
}
