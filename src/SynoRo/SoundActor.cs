/*
 * Plays the AudioSource on its own object as soon as it starts, then destroys the object after one
 * clip length, or keeps it alive while the source loops until StopSound or disabling destroys it.
 */
using UnityEngine;
using System.Collections;

namespace SynoRo
{
	/**
	 * Simple class that plays audio sources and then sends itself into oblivion.
	 */
	public class SoundActor : MonoBehaviour
	{
		private AudioSource loopingSA;

		private IEnumerator Start()
		{
			AudioSource audioSource = GetComponent<AudioSource>();
			audioSource.Play();
			if (audioSource.loop)
			{
				loopingSA = audioSource;
				yield break;
			}
			yield return new WaitForSeconds(audioSource.clip.length);
			Destroy(gameObject);
		}

		void OnDestroy()
		{
			if (loopingSA != null)
			{
				ActorAnimationEvents animEvents = GetComponentInParent<ActorAnimationEvents>();
				if (animEvents != null && animEvents.LoopedSA == this)
				{
					animEvents.LoopedSA = null;
				}
			}
		}

		/// <summary>
		/// Disabling ends the sound for good, including a loop.
		/// </summary>
		void OnDisable()
		{
			Destroy(gameObject);
		}

		public void StopSound()
		{
			loopingSA.Stop();
			Destroy(gameObject);
		}
	}
}
