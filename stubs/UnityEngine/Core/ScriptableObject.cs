// Stand-in for the Unity engine's ScriptableObject (engine API used by src/; not the engine's code).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T instance = (T)Activator.CreateInstance(typeof(T), true);
			Cloner.FillSerializedDefaults(instance);
			return instance;
		}
	}
}
