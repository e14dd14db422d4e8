// Stand-in for the Unity engine's UnityEvent family (engine API used by src/; not the engine's code).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		static readonly Type[] s_ArgumentTypes = new Type[0];

		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in PrepareInvoke(s_ArgumentTypes, new object[0]))
			{
				if (TargetAlive(call))
				{
					call();
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		static readonly Type[] s_ArgumentTypes = { typeof(T0) };

		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in PrepareInvoke(s_ArgumentTypes, new object[] { arg0 }))
			{
				if (TargetAlive(call))
				{
					call(arg0);
				}
			}
		}
	}

	/// <summary>
	/// Unlike Unity's two-argument UnityEvent, this stub has no public AddListener.
	/// </summary>
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		static readonly Type[] s_ArgumentTypes = { typeof(T0), typeof(T1) };

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (UnityAction<T0, T1> call in PrepareInvoke(s_ArgumentTypes, new object[] { arg0, arg1 }))
			{
				if (TargetAlive(call))
				{
					call(arg0, arg1);
				}
			}
		}
	}
}
