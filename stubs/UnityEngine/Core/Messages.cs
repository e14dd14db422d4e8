// Part of the stand-in for the Unity engine's script runtime: finds and calls MonoBehaviour messages (Awake, Update, ...) by reflection (not the engine's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class MessageSet
	{
		internal MethodInfo Awake;
		internal MethodInfo Start;
		internal MethodInfo Update;
		internal MethodInfo FixedUpdate;
		internal MethodInfo LateUpdate;
		internal MethodInfo OnEnable;
		internal MethodInfo OnDisable;
		internal MethodInfo OnDestroy;
		internal MethodInfo OnApplicationPause;
		internal MethodInfo OnApplicationQuit;
	}

	internal static class Messages
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<Type, MessageSet> s_Sets = new Dictionary<Type, MessageSet>();
		private static readonly Dictionary<(Type, string), List<MethodInfo>> s_Named = new Dictionary<(Type, string), List<MethodInfo>>();

		internal static MessageSet For(Type type)
		{
			MessageSet set;
			if (!s_Sets.TryGetValue(type, out set))
			{
				set = new MessageSet();
				set.Awake = Find(type, "Awake", 0);
				set.Start = Find(type, "Start", 0);
				set.Update = Find(type, "Update", 0);
				set.FixedUpdate = Find(type, "FixedUpdate", 0);
				set.LateUpdate = Find(type, "LateUpdate", 0);
				set.OnEnable = Find(type, "OnEnable", 0);
				set.OnDisable = Find(type, "OnDisable", 0);
				set.OnDestroy = Find(type, "OnDestroy", 0);
				set.OnApplicationPause = Find(type, "OnApplicationPause", 1);
				set.OnApplicationQuit = Find(type, "OnApplicationQuit", 0);
				s_Sets[type] = set;
			}
			return set;
		}

		private static MethodInfo Find(Type type, string name, int parameterCount)
		{
			foreach (MethodInfo m in Named(type, name))
			{
				if (m.GetParameters().Length == parameterCount)
				{
					return m;
				}
			}
			return null;
		}

		// Methods of that name, the most derived first, declared on the script classes (any access level).
		private static List<MethodInfo> Named(Type type, string name)
		{
			List<MethodInfo> methods;
			if (!s_Named.TryGetValue((type, name), out methods))
			{
				methods = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition && !m.IsAbstract)
						{
							methods.Add(m);
						}
					}
				}
				s_Named[(type, name)] = methods;
			}
			return methods;
		}

		internal static void Call(MonoBehaviour target, MethodInfo method, params object[] args)
		{
			if (method == null)
			{
				return;
			}
			object result;
			try
			{
				result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return;
			}
			// Any message that returns an IEnumerator is started as a coroutine here, while Unity
			// does this only for some messages such as Start and reports an error for an Awake or
			// Update written as a coroutine.
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !target.m_Destroyed)
			{
				target.StartCoroutine(routine);
			}
		}

		// SendMessage: a method of that name taking the value, or taking nothing.
		internal static bool Send(MonoBehaviour target, string name, object value)
		{
			MethodInfo withValue = null;
			MethodInfo without = null;
			foreach (MethodInfo m in Named(target.GetType(), name))
			{
				int count = m.GetParameters().Length;
				if (count == 1 && withValue == null)
				{
					withValue = m;
				}
				else if (count == 0 && without == null)
				{
					without = m;
				}
			}
			if (withValue != null)
			{
				Call(target, withValue, value);
				return true;
			}
			if (without != null)
			{
				Call(target, without);
				return true;
			}
			return false;
		}
	}
}
