/*
 * Creates a new GameObject named SoundActor carrying SoundActor and AudioSource components, with
 * the clip and optional mixer group assigned, and returns it; the looping variant also sets loop
 * on that AudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace SynoRo
{
	public static class AudioUtils
	{
		public static GameObject PlaySound(AudioClip clip, AudioMixerGroup mixerGroup = null)
		{
			return InstantiateSoundActor(clip, mixerGroup);
		}

		public static GameObject PlayLoopingSound(AudioClip clip, AudioMixerGroup mixerGroup = null)
		{
			GameObject soundActor = InstantiateSoundActor(clip, mixerGroup);
			soundActor.GetComponent<AudioSource>().loop = true;
			return soundActor;
		}
		
		private static GameObject InstantiateSoundActor(AudioClip clip, AudioMixerGroup mixerGroup = null)
		{
			System.Type[] type = {typeof(SoundActor), typeof(AudioSource)};

			GameObject soundActor = new GameObject("SoundActor", type);
			AudioSource audioSource = soundActor.GetComponent<AudioSource>();
			audioSource.clip = clip;
			// With the default null group the source is assigned no mixer group.
			audioSource.outputAudioMixerGroup = mixerGroup;
			
			return soundActor;
		}
	}
}
