// Stand-in for the Unity engine's AOT.MonoPInvokeCallbackAttribute (src imports its namespace; not the engine's code).
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type)
		{
		}
	}
}
