/*
 * Manages a particle system's lifetime. A one-shot system waits for its duration plus particle
 * lifetime, then up to three more seconds while particles remain, and destroys its object. A
 * looping system is kept until StopParticles turns off emission and waits the same way. Disabling
 * the object also destroys it.
 */
using System.Collections;
using UnityEngine;

namespace SynoRo
{
	[RequireComponent( typeof( ParticleSystem ) )]
	public class PSActor : MonoBehaviour
	{
		private ParticleSystem loopingPS;

		public VehicleController.PointOfInterest point = VehicleController.PointOfInterest.None;

		IEnumerator Start()
		{
			ParticleSystem ps = GetComponent<ParticleSystem>();
			
			// looping, just keep a reference and cya
			if (ps.loop)
			{
				loopingPS = ps;
				yield break;
			}

			// Example: a duration of 2 and a start lifetime of 1.5 wait 3.5 seconds.
			yield return new WaitForSeconds( ps.duration + ps.startLifetime );

			int TimeoutCount = 3;
			while (ps.particleCount > 0 && TimeoutCount > 0)
			{
				yield return new WaitForSeconds( 1 );
				TimeoutCount--;
			}

			Destroy( gameObject );
		}

		void OnDestroy()
		{
			// A looping actor removes itself from the parent's LoopedPS slot, but only if it still
			// fills that slot.
			if (loopingPS != null)
			{
				ActorAnimationEvents aae = GetComponentInParent<ActorAnimationEvents>();
				if (aae != null && aae.LoopedPS == this)
					aae.LoopedPS = null;
			}
		}

		void OnDisable()
		{
			Destroy( gameObject );
		}

		public void StopParticles()
		{
			// Only valid for looping systems; loopingPS is null for one-shot ones.
			ParticleSystem.EmissionModule em = loopingPS.emission;
			em.enabled = false;

			StartCoroutine( WaitForParticlesAndEnd() );
		}

		private IEnumerator WaitForParticlesAndEnd()
		{
			int TimeoutCount = 3;
			while (loopingPS.particleCount > 0 && TimeoutCount > 0)
			{
				yield return new WaitForSeconds( 1 );
				TimeoutCount--;
			}
			
			Destroy( gameObject );
		}
	}
}
