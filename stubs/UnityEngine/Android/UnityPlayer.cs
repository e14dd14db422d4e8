// Stand-in for the Android player's Java class com.unity3d.player.UnityPlayer and its activity (Java members src/ calls; not the engine's code).
namespace UnityEngine
{
	[JavaClass("com.unity3d.player.UnityPlayer")]
	internal static class UnityPlayer
	{
		public static readonly UnityPlayerActivity currentActivity = new UnityPlayerActivity();

		// How the device answers the game: a message to a named GameObject.
		internal static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			GameObject target = GameObject.Find(gameObjectName);
			if (target == null)
			{
				Debug.LogWarning("UnitySendMessage: object " + gameObjectName + " not found.");
				return;
			}
			target.SendMessage(methodName, message);
		}
	}

	internal sealed class UnityPlayerActivity
	{
		internal static int s_movedToBack;

		static UnityPlayerActivity()
		{
			Player.OnReset += () => s_movedToBack = 0;
		}

		public void runOnUiThread(AndroidJavaRunnable runnable)
		{
			runnable();
		}

		// The back key at the root screen sends the app to the background; the host decides when it pauses or resumes.
		public bool moveTaskToBack(bool nonRoot)
		{
			s_movedToBack++;
			return true;
		}
	}
}
