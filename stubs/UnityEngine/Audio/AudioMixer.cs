// Stand-in for the Unity engine's AudioMixer, AudioMixerGroup and AudioMixerSnapshot (engine API used by src/; not the engine's code).
// A mixer keeps the values set on it and its current snapshot; the host builds one with its group paths and snapshot names.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
		readonly List<AudioMixerSnapshot> m_snapshots = new List<AudioMixerSnapshot>();

		// Host API: group paths such as "Master/Music" (a group's name is its last part); the first snapshot is current.
		public AudioMixer(string name, string[] groupPaths, string[] snapshotNames)
		{
			this.name = name;
			foreach (string path in groupPaths)
			{
				m_groups.Add(new AudioMixerGroup(this, path));
			}
			foreach (string snapshotName in snapshotNames)
			{
				m_snapshots.Add(new AudioMixerSnapshot(this, snapshotName));
			}
			currentSnapshot = m_snapshots.Count > 0 ? m_snapshots[0] : null;
		}

		// Host API: the snapshot last transitioned to.
		public AudioMixerSnapshot currentSnapshot { get; internal set; }

		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return m_values.TryGetValue(name, out value);
		}

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return m_groups.FindAll(group => group.path.Contains(subPath)).ToArray();
		}

		public AudioMixerSnapshot FindSnapshot(string name)
		{
			return m_snapshots.Find(snapshot => snapshot.name == name);
		}
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(AudioMixer mixer, string path)
		{
			audioMixer = mixer;
			this.path = path;
			name = path.Substring(path.LastIndexOf('/') + 1);
		}

		internal string path { get; private set; }

		public AudioMixer audioMixer { get; private set; }
	}

	public class AudioMixerSnapshot : Object
	{
		readonly AudioMixer m_mixer;

		internal AudioMixerSnapshot(AudioMixer mixer, string name)
		{
			m_mixer = mixer;
			this.name = name;
		}

		public void TransitionTo(float timeToReach)
		{
			m_mixer.currentSnapshot = this;
		}
	}
}
