using UnityEngine;
using System.Collections.Generic;

namespace FENVEVEX.ParticlePhysics
{
	/// <summary>
	/// Owns the particles and constraints below it in the hierarchy and steps them once per physics
	/// tick.
	/// </summary>
	public class PPObject : MonoBehaviour
	{
		public float m_gravityScale = 1.0f;
		[Tooltip("Damping removes energy from every particle at each time step. It is a cheap way to simulate air/water friction. It also makes the object more stable; if your object is having a hard time reaching a steady state, try adding a bit more damping to it.")]
		public float m_damping = 0.99f;
		[Tooltip("Sets the number of iterations the constraint solver will run. A higher value makes the simulation more accurate but takes longer to finish. This number varies for each individual object's setup. Try different values until you find the lowest value that doesn't produce visible errors.")]
		public int m_numConstraintSolverIterations = 3;
		
		private HashSet<PPParticle> m_particles = new HashSet<PPParticle>();
		private HashSet<PPConstraint> m_constraints = new HashSet<PPConstraint>();
		
		public void OnValidate()
		{
			m_damping = Mathf.Clamp01(m_damping);
		}

		public void FixedUpdate()
		{
			// Must run before integration so manually moved fixed particles carry their fixed
			// neighbours along and are not read as having a velocity.
			ProcessFixedParticlesMovedManually();
			
			IntegrateParticles();
			SolveConstraints();

			// Syncing after solving makes the transforms show the constrained positions, not the
			// raw integrated ones.
			SyncParticleGameObjectsTransforms();
		}

		// The position of LATE update is not used in the physics, it's only a visual effect to better sync the physics object and its children
		public void LateUpdate()
		{
			SyncParticleGameObjectsTransforms();
		}
		
		private void ProcessFixedParticlesMovedManually()
		{
			// if fixed particles have been moved manually, add the translation to their constrained fixed particles too

			foreach(PPParticle particle in m_particles)
			{
				// A fixed particle only differs from its previous position when moved from
				// outside, because integration resets its velocity every step.
				if(particle.IsFixed && particle.IsMoving)
				{
					Vector3 velocity = particle.Position - particle.PreviousPosition;

					foreach(PPConstraint constraint in m_constraints)
					{
						// Only distance constraints are followed, and only one link deep: a fixed
						// neighbour of a fixed neighbour is not moved.
						if(constraint is PPDistanceConstraint)
						{
							PPDistanceConstraint distanceConstraint = (PPDistanceConstraint)constraint;
							
							// find out the constraint's other particle
							
							PPParticle particleConstrained = null;
							
							if(distanceConstraint.m_particleA == particle)
							{
								particleConstrained = distanceConstraint.m_particleB;
							}
							else if (distanceConstraint.m_particleB == particle)
							{
								particleConstrained = distanceConstraint.m_particleA;
							}
							
							// apply the position and velocity offsets to it
							
							if(particleConstrained != null && particleConstrained.IsFixed)
							{
								particleConstrained.Position += velocity;
								particleConstrained.ResetVelocity();
							}
						}
					}
					
					particle.ResetVelocity();
				}
			}
		}

		private void IntegrateParticles()
		{
			foreach(PPParticle particle in m_particles)
			{
				// multiply gravity by the particle's mass to get the force and then add it
				Vector3 gravity = Physics2D.gravity;
				// Gravity is scaled by mass here and divided by mass again in AddForce, so every
				// particle falls at the same rate whatever its mass.
				particle.AddForce(gravity * (m_gravityScale * particle.Mass));
				
				// finally, integrate
				particle._Integrate(Time.deltaTime, m_damping);
			}
		}
		
		private void SolveConstraints()
		{
			if(m_constraints.Count > 0)
			{
				// Each pass solves constraints one after another, so later ones can undo earlier
				// ones; more passes bring the set closer to satisfying all of them.
				for(int i=0; i<m_numConstraintSolverIterations; i++)
				{
					foreach(PPConstraint constraint in m_constraints)
					{
						constraint._Solve();
					}
				}
			}
		}
		
		private void SyncParticleGameObjectsTransforms()
		{
			foreach(PPParticle particle in m_particles)
			{
				particle._SyncGameObjectTransform();
			}
		}

		public void _AddParticle(PPParticle particle)
		{
			m_particles.Add(particle);
		}
		
		public void _RemoveParticle(PPParticle particle)
		{
			m_particles.Remove(particle);
		}
		
		public void _AddConstraint(PPConstraint constraint)
		{
			m_constraints.Add(constraint);
		}
		
		public void _RemoveConstraint(PPConstraint constraint)
		{
			m_constraints.Remove(constraint);
		}
	}
}
