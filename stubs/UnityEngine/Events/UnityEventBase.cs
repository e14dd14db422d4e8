// Stand-in for the Unity engine's UnityEventBase and its persistent (inspector-wired) calls (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		// Wired in the inspector: copied by Instantiate, targets inside the copy point at the copy.
		[SerializeField]
		List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		// Added by code at run time: not serialized, so a copy starts without them.
		[NonSerialized]
		List<Delegate> m_Calls;

		// Host API: the inspector wiring of a scene. The method gets the event's arguments when its
		// parameters match them, and none otherwise.
		public void AddPersistentListener(Object target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentCall.Mode.EventDefined });
		}

		// Host API: the inspector wiring with a fixed argument (an Object, int, float, string or bool).
		public void AddPersistentListener(Object target, string methodName, object argument)
		{
			PersistentCall call = new PersistentCall { target = target, methodName = methodName };
			switch (argument)
			{
				case int i: call.mode = PersistentCall.Mode.Int; call.intArgument = i; break;
				case float f: call.mode = PersistentCall.Mode.Float; call.floatArgument = f; break;
				case string s: call.mode = PersistentCall.Mode.String; call.stringArgument = s; break;
				case bool b: call.mode = PersistentCall.Mode.Bool; call.boolArgument = b; break;
				default: call.mode = PersistentCall.Mode.Object; call.objectArgument = (Object)argument; break;
			}
			m_PersistentCalls.Add(call);
		}

		internal void AddCall(Delegate call)
		{
			if (m_Calls == null)
			{
				m_Calls = new List<Delegate>();
			}
			m_Calls.Add(call);
		}

		// Runs the persistent calls, then gives the runtime listeners to call, in the order they were added.
		internal Delegate[] PrepareInvoke(Type[] argumentTypes, object[] arguments)
		{
			foreach (PersistentCall call in m_PersistentCalls)
			{
				call.Invoke(argumentTypes, arguments);
			}
			return m_Calls == null ? new Delegate[0] : m_Calls.ToArray();
		}

		// A listener whose target object has been destroyed is skipped, as the engine does.
		internal static bool TargetAlive(Delegate call)
		{
			Object owner = call.Target as Object;
			return ReferenceEquals(owner, null) || owner != null;
		}
	}

	[Serializable]
	class PersistentCall
	{
		public enum Mode { EventDefined, Object, Int, Float, String, Bool }

		public Object target;
		public string methodName;
		public Mode mode;
		public Object objectArgument;
		public int intArgument;
		public float floatArgument;
		public string stringArgument;
		public bool boolArgument;

		public void Invoke(Type[] argumentTypes, object[] arguments)
		{
			if (target == null)
			{
				return;
			}
			switch (mode)
			{
				case Mode.EventDefined:
					MethodInfo method = FindMethod(p => Matches(p, argumentTypes));
					if (method != null)
					{
						method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
					}
					else
					{
						Call(p => p.Length == 0, null);
					}
					break;
				case Mode.Object:
					Call(p => p.Length == 1 && typeof(Object).IsAssignableFrom(p[0].ParameterType), objectArgument);
					break;
				case Mode.Int:
					Call(p => p.Length == 1 && p[0].ParameterType == typeof(int), intArgument);
					break;
				case Mode.Float:
					Call(p => p.Length == 1 && p[0].ParameterType == typeof(float), floatArgument);
					break;
				case Mode.String:
					Call(p => p.Length == 1 && p[0].ParameterType == typeof(string), stringArgument);
					break;
				case Mode.Bool:
					Call(p => p.Length == 1 && p[0].ParameterType == typeof(bool), boolArgument);
					break;
			}
		}

		void Call(Func<ParameterInfo[], bool> accepts, object argument)
		{
			MethodInfo method = FindMethod(accepts);
			if (method == null)
			{
				throw new MissingMethodException(target.GetType().FullName, methodName);
			}
			method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new object[] { argument }, null);
		}

		static bool Matches(ParameterInfo[] parameters, Type[] types)
		{
			if (parameters.Length != types.Length)
			{
				return false;
			}
			for (int i = 0; i < types.Length; i++)
			{
				if (parameters[i].ParameterType != types[i])
				{
					return false;
				}
			}
			return true;
		}

		MethodInfo FindMethod(Func<ParameterInfo[], bool> accepts)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == methodName && accepts(method.GetParameters()))
					{
						return method;
					}
				}
			}
			return null;
		}
	}
}
