// Stand-in for the Unity engine's immediate-mode GUI and GUILayout (engine API used by src/; not the engine's code).
// Nothing is drawn and nothing is pressed.

namespace UnityEngine
{
	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}

	public static class GUILayout
	{
		public static bool Button(string text)
		{
			return false;
		}

		public static bool Toggle(bool value, string text)
		{
			return value;
		}

		public static void BeginHorizontal()
		{
		}

		public static void EndHorizontal()
		{
		}
	}
}
