// Stand-in for the Unity engine's Animator and AnimatorStateInfo (engine API used by src/; not the engine's code).
// No state machine runs: the animator keeps its parameters and the state last played per layer.
// The host plays the state machine's part (reads triggers with GetBool, sets floats, sends animation events).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// Runtime state: not serialized, so a copy made by Instantiate starts afresh as in Unity.
		class State
		{
			public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
			public readonly Dictionary<int, int> ints = new Dictionary<int, int>();
			public readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
			public readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();
		}

		[NonSerialized]
		State m_state;

		State state
		{
			get
			{
				if (m_state == null)
				{
					m_state = new State();
				}
				return m_state;
			}
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// CRC-32 of the name, so "" gives 0.
		public static int StringToHash(string name)
		{
			return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name));
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			state.bools[id] = true;
		}

		// Host API as in Unity: a trigger reads as a bool that stays set until consumed.
		public bool GetBool(string name)
		{
			bool value;
			state.bools.TryGetValue(StringToHash(name), out value);
			return value;
		}

		public void SetInteger(int id, int value)
		{
			state.ints[id] = value;
		}

		public int GetInteger(int id)
		{
			int value;
			state.ints.TryGetValue(id, out value);
			return value;
		}

		// Host API as in Unity: the controller's curves set floats such as "Aim".
		public void SetFloat(string name, float value)
		{
			state.floats[StringToHash(name)] = value;
		}

		public float GetFloat(int id)
		{
			float value;
			state.floats.TryGetValue(id, out value);
			return value;
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			state.layers[layer] = new AnimatorStateInfo(stateNameHash, normalizedTime);
		}

		// Host API as in Unity: the state last played on the layer.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			state.layers.TryGetValue(layerIndex, out info);
			return info;
		}
	}

	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo(int fullPathHash, float normalizedTime)
		{
			this.fullPathHash = fullPathHash;
			this.normalizedTime = normalizedTime;
		}

		public int fullPathHash { get; private set; }
		public float normalizedTime { get; private set; }
	}
}
