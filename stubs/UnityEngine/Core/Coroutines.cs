// Part of the stand-in for the Unity engine's coroutine scheduler: runs MonoBehaviour coroutines on the player loop (not the engine's code).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Custom,
			Async,
			Child
		}

		internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			s_Running.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			if (co.m_Done)
			{
				return;
			}
			co.m_Done = true;
			s_Running.Remove(co);
			if (co.m_Child != null)
			{
				Stop(co.m_Child);
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (co.m_Owner == owner)
				{
					Stop(co);
				}
			}
		}

		// Resumes the coroutines whose wait ends at this point of the frame.
		internal static void Resume(Wait point)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (!co.m_Done && IsReady(co, point))
				{
					Step(co);
				}
			}
		}

		private static bool IsReady(Coroutine co, Wait point)
		{
			switch (co.m_Wait)
			{
				case Wait.EndOfFrame:
					return point == co.m_Wait;
				case Wait.Child:
					return false;
			}
			if (point != Wait.NextFrame || Time.s_FrameCount <= co.m_YieldFrame)
			{
				return false;
			}
			try
			{
				switch (co.m_Wait)
				{
					case Wait.Seconds:
						return Time.s_Time >= co.m_ResumeAt;
					case Wait.Custom:
						return !((CustomYieldInstruction)co.m_Yielded).keepWaiting;
					case Wait.Async:
						return ((AsyncOperation)co.m_Yielded).isDone;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Stop(co);
				return false;
			}
			return true;
		}

		private static void Step(Coroutine co)
		{
			while (true)
			{
				bool more;
				try
				{
					more = co.m_Routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (co.m_Done)
				{
					return;
				}
				if (!more)
				{
					Finish(co);
					return;
				}
				object yielded = co.m_Routine.Current;
				co.m_Yielded = yielded;
				co.m_YieldFrame = Time.s_FrameCount;
				co.m_Child = null;
				Coroutine inner = yielded as Coroutine;
				if (yielded is IEnumerator)
				{
					inner = new Coroutine(co.m_Owner, (IEnumerator)yielded);
					co.m_Child = inner;
					s_Running.Add(inner);
					Step(inner);
				}
				if (inner != null)
				{
					if (inner.m_Done)
					{
						continue;
					}
					co.m_Wait = Wait.Child;
					if (inner.m_Waiters == null)
					{
						inner.m_Waiters = new List<Coroutine>();
					}
					inner.m_Waiters.Add(co);
					return;
				}
				if (yielded is WaitForSeconds)
				{
					co.m_Wait = Wait.Seconds;
					co.m_ResumeAt = (Time.s_InFixedStep ? Time.s_FixedTime : Time.s_Time) + ((WaitForSeconds)yielded).m_Seconds - 1e-6;
				}
				else if (yielded is WaitForEndOfFrame)
				{
					co.m_Wait = Wait.EndOfFrame;
				}
				else if (yielded is CustomYieldInstruction)
				{
					co.m_Wait = Wait.Custom;
				}
				else if (yielded is AsyncOperation)
				{
					co.m_Wait = Wait.Async;
				}
				else
				{
					co.m_Wait = Wait.NextFrame;
				}
				return;
			}
		}

		private static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_Running.Remove(co);
			if (co.m_Waiters == null)
			{
				return;
			}
			foreach (Coroutine waiter in co.m_Waiters)
			{
				if (!waiter.m_Done && waiter.m_Wait == Wait.Child)
				{
					Step(waiter);
				}
			}
		}
	}
}
