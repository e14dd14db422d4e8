// Stand-in for the Unity engine's UnityEngine.Assertions namespace: src imports it and calls nothing in it (not the engine's code).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
