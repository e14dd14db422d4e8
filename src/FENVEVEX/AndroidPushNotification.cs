/*
 * Schedules and cancels local notifications through a static native class, and on Init registers
 * the device push token with the server. pushId numbers the scheduled notifications from 1 upward
 * and returns to 1 whenever all notifications are cancelled, which Init does first.
 */
namespace FENVEVEX {
	using UnityEngine;
	using System.Collections;

	public class AndroidPushNotification : IPushNotification {
		public const string soundFile = "localPushSound.mp3";
		public const string localPushSoundPath = "Scripts/FENVEVEX/Editor/iOS/";
		private int pushId = 1;

		public AndroidPushNotification() {}

		/// <summary>
		/// Cancelling first also resets pushId, so numbering restarts at 1 before the token is
		/// fetched and sent.
		/// </summary>
		public override void Init() {
			CancelAllLocalNotifications();
			token = GetDeviceToken();
			HYRoot.SendRegistrationToServer(token);
		}
		
		public override IEnumerator SendToken() {
			yield return null;
		}

		public override void CreateLocalNotification(string text,float time) {
			using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.LocalNotification")) {
				if(plugin!=null) {
					// Each notification gets a fixed title and the current pushId; e.g. right
					// after a cancel, three calls use ids 1, 2 and 3.
					plugin.CallStatic("CreateLocalNotification","Jumping Jam",text,time,pushId);
					pushId++;
				}
			}
		}

		public override void CancelAllLocalNotifications() {
			pushId = 1;
			using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.LocalNotification")) {
				if(plugin!=null) {
					plugin.CallStatic("CancelAllLocalNotifications");
				}
			}
		}

		public override void ResetBadgeNumber() {}

		/// <summary>
		/// Asks the bridge for a token using the configured ProjectNumber; returns an empty string
		/// when the bridge call isn't made, and Init still sends that value to the server.
		/// </summary>
		private string GetDeviceToken() {
			string value = string.Empty;
			string projectNumber = Config.GetString(Config.platformString, "ProjectNumber");
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<string>("GetGCMToken",projectNumber);
					}
				}
			}
			return value;
		}
	}
}
