/*
 * Tracks which fluid effectors are inside this trigger and drives their enter, stay and exit
 * callbacks. Each effector maps to its colliders currently overlapping, so an effector with
 * several colliders gets OnPoolEnter once, on its first collider, and OnPoolExit once, when its
 * last collider leaves. FixedUpdate calls OnPoolStay on each tracked effector every physics step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SynoRo
{
	public class FluidPool : MonoBehaviour
	{
		public enum Usage
		{
			Pool,
			DynamicScenery
		}

		public Usage m_usage;

		public float m_drag;

		public float m_angularDrag;

		public float m_damagePerSecond;

		public ParticleSystem m_particlesWhenSubmerged;

		private Dictionary<FluidEffector, List<Collider2D>> m_submergedEffectors;

		public AudioSource m_poolAudioSource;

		public ParticleSystem ParticlesWhenSubmerged
		{
			get
			{
				return m_particlesWhenSubmerged;
			}
		}
		
		/// <summary>
		/// Maps the usage to a damage source; any unhandled value falls back to Pool and logs an
		/// error.
		/// </summary>
		public VehicleDamage.DamageSource DamageSourceFromUsage
		{
			get
			{
				VehicleDamage.DamageSource result;
				switch (m_usage)
				{
				case Usage.Pool:
					result = VehicleDamage.DamageSource.Pool;
					break;
				case Usage.DynamicScenery:
					result = VehicleDamage.DamageSource.DynamicScenery;
					break;
				default:
					result = VehicleDamage.DamageSource.Pool;
					FENVEVEX.Log.Error("Unhandled case.");
					break;
				}
				return result;
			}
		}

		public void Awake()
		{
			m_submergedEffectors = new Dictionary<FluidEffector, List<Collider2D>>();
			m_poolAudioSource = GetComponentInChildren<AudioSource>();
		}

		public void FixedUpdate()
		{
			foreach (var effector in m_submergedEffectors.Keys)
			{
				// Skips effectors that were destroyed while inside, since they never fire an exit
				// trigger.
				if (effector != null)
					effector.OnPoolStay(this);
			}
		}
		
		public void OnTriggerEnter2D(Collider2D collider)
		{
			FluidEffector fluidEffector = collider.GetComponentInParent<FluidEffector>();
			
			if (fluidEffector != null)
			{
				List<Collider2D> list;

				if (! m_submergedEffectors.TryGetValue(fluidEffector, out list))
				{
					list = new List<Collider2D>();
					m_submergedEffectors.Add(fluidEffector, list);
					fluidEffector.OnPoolEnter(this);
					if (m_poolAudioSource != null)
						m_poolAudioSource.Play();
				}
				
				list.Add(collider);
			}
		}

		public void OnTriggerExit2D(Collider2D collider)
		{
			FluidEffector fluidEffector = collider.GetComponentInParent<FluidEffector>();
			List<Collider2D> list;

			if (fluidEffector != null && m_submergedEffectors.TryGetValue(fluidEffector, out list))
			{
				list.Remove(collider);

				// Releases the effector only once its last collider has left: with two colliders
				// inside, one exit keeps it submerged.
				if (list.Count == 0)
				{
					fluidEffector.OnPoolExit(this);
					list = null;
					m_submergedEffectors.Remove(fluidEffector);
				}
			}
		}
	}
}
