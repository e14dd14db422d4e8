// Stand-in for the game's Android plugin class com.BrinetroGames.Plugin.LocalNotification, for the members AndroidPushNotification calls
// (not the plugin's code). Scheduled notifications are kept for the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
	[JavaClass("com.BrinetroGames.Plugin.LocalNotification")]
	internal static class LocalNotificationPlugin
	{
		internal static readonly List<Player.LocalNotification> s_scheduled = new List<Player.LocalNotification>();

		static LocalNotificationPlugin()
		{
			Player.OnReset += s_scheduled.Clear;
		}

		public static void CreateLocalNotification(string title, string text, float delay, int id)
		{
			s_scheduled.Add(new Player.LocalNotification(title, text, delay, id));
		}

		public static void CancelAllLocalNotifications()
		{
			s_scheduled.Clear();
		}
	}
}
