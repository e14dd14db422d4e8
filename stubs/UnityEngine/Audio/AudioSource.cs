// Stand-in for the Unity engine's AudioSource (engine API used by src/; not the engine's code).
// No sound is made: a source plays from Play until Stop, or until its clip's length has passed on the
// unscaled clock when it does not loop; one-shots count as playing for their clip's length.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		// Playback is not serialized: a copy made by Instantiate is silent, as in Unity.
		[NonSerialized]
		bool m_playing;
		[NonSerialized]
		float m_clipEnd;
		[NonSerialized]
		float m_oneShotsEnd;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying
		{
			get
			{
				float now = Time.unscaledTime;
				return (m_playing && (loop || now < m_clipEnd)) || now < m_oneShotsEnd;
			}
		}

		public void Play()
		{
			m_playing = clip != null;
			m_clipEnd = m_playing ? Time.unscaledTime + clip.length : 0f;
		}

		public void Stop()
		{
			m_playing = false;
			m_oneShotsEnd = 0f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			m_oneShotsEnd = Mathf.Max(m_oneShotsEnd, Time.unscaledTime + clip.length);
		}
	}
}
