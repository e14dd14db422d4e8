// Stand-in for the Unity engine's MonoBehaviour and Coroutine (engine API used by src/; not the engine's code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_GameObject == null || !m_GameObject.IsLive || m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this)
			{
				Coroutines.Stop(routine);
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal bool m_Done;
		internal Coroutines.Wait m_Wait;
		internal object m_Yielded;
		internal double m_ResumeAt;
		internal int m_YieldFrame;
		// The coroutine made for a nested IEnumerator; it stops with this one.
		internal Coroutine m_Child;
		internal List<Coroutine> m_Waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Routine = routine;
		}
	}
}
