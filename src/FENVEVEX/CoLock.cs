using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FENVEVEX
{
	/// <summary>
	/// Cooperative locks for coroutines on the main thread; a lock is only an entry in the
	/// dictionary, keyed by the object.
	/// </summary>
	public static class CoLock
	{
		// Locks a given object so it won't be taken by another coroutine
		// return true if we get the lock
		// return false if somebody else already has the lock
		public static bool GetLock(object o)
		{
			if (CoLock.IsLocked(o))
			{
				return false;
			}
			else
			{
				// Any caller may release the lock later; there is no ownership check.
				locks[o] = true;
				return true;
			}
		}

		// Releases the locked assigned for a given object
		public static void ReleaseLock(object o)
		{
			if (IsLocked(o))
			{
				locks.Remove(o);
			}
		}

		// returns true if there is a lock on the given object
		// returns false otherwise
		public static bool IsLocked(object o)
		{
			return locks.ContainsKey(o);
		}

		// Makes current coroutine wait for a given object lock to released
		// IMPORTANT: this proc does NOT lock the given object
		public static Coroutine Wait(object o, float pollSeconds)
		{
			// The wait runs on the HYRoot instance, so it needs HYRoot.Instance and stops if that
			// object is destroyed.
			return HYRoot.StartCo(CoWait(o, pollSeconds));
		}

		private static IEnumerator CoWait(object o, float pollSeconds)
		{
			while (IsLocked(o))
			{
				yield return new WaitForSeconds(pollSeconds);
			}
		}


		// Makes current coroutine wait and locks object when lock is released
		public static Coroutine WaitAndGetLock(object o, float pollSeconds)
		{
			return HYRoot.StartCo(CoWaitAndGetLock(o, pollSeconds));
		}

		public static IEnumerator CoWaitAndGetLock(object o, float pollSeconds)
		{
			// Checks again every pollSeconds, so taking the lock can come up to one interval after
			// it is released.
			while (IsLocked(o))
			{
				yield return new WaitForSeconds(pollSeconds);
			}
			GetLock(o);
		}

		private static Dictionary<object, bool> locks = new Dictionary<object, bool>();
	}
}
