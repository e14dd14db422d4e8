using UnityEngine;
using FENVEVEX;
using FENVEVEX.ParticlePhysics;

namespace SynoRo
{
    /// <summary>
    /// Applies and records the setups of a Ragdoll.
    /// </summary>
    public class RagdollController : MonoBehaviour 
    {
        /// <summary>
        /// The setups defined for this Ragdoll.
        /// </summary>
        public RagdollSetup[] m_setups;
        
        /// <summary>
        /// Applies the setup indexed by the given number.
        /// </summary>
        /// <param name="setupIndex">The setup index.</param>
        public void ApplySetup(int setupIndex)
        {
            // An out-of-range index is ignored silently.
            if (setupIndex >= 0 && setupIndex < m_setups.Length)
            {
                RagdollSetup setup = m_setups[setupIndex];

                // Apply the particles setups.
                foreach (RagdollParticleSetup particleSetup in setup.particleSetups)
                {
                    // Null entries are skipped, for example when a recorded particle has since
                    // been destroyed.
                    if (particleSetup.particle != null)
                    {
                        particleSetup.particle.IsFixed = particleSetup.isFixed;
                    }
                }

                // Apply the angle constraints setups.
                foreach (RagdollAngleConstraintSetup angleConstraintSetup in setup.angleConstraintSetups)
                {
                    if (angleConstraintSetup.angleConstraint != null)
                    {
                        angleConstraintSetup.angleConstraint.enabled = angleConstraintSetup.enabled;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the current ragdoll configuration on the setup indexed by the given number.
        /// </summary>
        /// <param name="setupIndex">The setup index.</param>
        public void RecordSetup(int setupIndex)
        {
            if (setupIndex >= 0 && setupIndex < m_setups.Length)
            {
                RagdollSetup setup = m_setups[setupIndex];

                // Record the particles setups.
                setup.particleSetups.Clear();
                // GetComponentsInChildren includes this object but skips inactive GameObjects, so
                // particles on inactive children are never recorded.
                PPParticle[] particles = GetComponentsInChildren<PPParticle>();
                foreach (PPParticle particle in particles)
                {
                    RagdollParticleSetup particleSetup;

                    particleSetup = new RagdollParticleSetup();
                    particleSetup.particle = particle;
                    particleSetup.isFixed = particle.IsFixed;
                    setup.particleSetups.Add(particleSetup);
                }

                // Record the angle constraints setups.
                setup.angleConstraintSetups.Clear();
                PPAngleConstraint[] angleConstraints = GetComponentsInChildren<PPAngleConstraint>();
                foreach (PPAngleConstraint angleConstraint in angleConstraints)
                {
                    RagdollAngleConstraintSetup angleConstraintSetup;

                    angleConstraintSetup = new RagdollAngleConstraintSetup();
                    angleConstraintSetup.angleConstraint = angleConstraint;
                    // The current enabled state is stored, so a constraint disabled at recording
                    // time is disabled again by ApplySetup.
                    angleConstraintSetup.enabled = angleConstraint.enabled;
                    setup.angleConstraintSetups.Add(angleConstraintSetup);
                }
            }
        }

        /// <summary>
        /// Draws GUI buttons to manage the setups.
        /// </summary>
        public void OnGUI()
        {
            // One row per setup is drawn on every GUI event. The name button applies the setup;
            // RECORD overwrites it with the current state.
            for (int i = 0; i < m_setups.Length; i++)
            {
                RagdollSetup setup = m_setups[i];

                GUILayout.BeginHorizontal();
                {
                    if (GUILayout.Button(setup.name))
                    {
                        ApplySetup(i);
                    }

                    if (GUILayout.Button("RECORD"))
                    {
                        RecordSetup(i);
                    }
                }
                GUILayout.EndHorizontal();
            }
        }
    }
}
