/*
 * Shows native message boxes through a bridge object that is looked up on first use and cached,
 * posting each display to the Android UI thread with runOnUiThread.
 */
namespace FENVEVEX {
	using UnityEngine;

	public class AndroidMessageBox : IMessageBox {
		/// <summary>
		/// Both fields are filled together by SetContext on first use and kept for all later calls.
		/// </summary>
		private AndroidJavaObject messageBox;
		private AndroidJavaObject activityContext;

		public AndroidMessageBox() {}

		public override void Show(string title,string body,string acceptButtonLabel) {
			object[] objParams = new string[1] { acceptButtonLabel };
			SetContext();
			// The display is posted to the UI thread rather than called directly; the lambda
			// captures the title, body and label array.
			activityContext.Call("runOnUiThread",new AndroidJavaRunnable(() =>
			{
				messageBox.Call("Show", title, body, objParams);
			}));
		}

		protected override void Show(string title,string body,string[] buttonsLabels,string goName,string methodName) {
			object[] objParams = new object[1];
			objParams = buttonsLabels;
			SetContext();
			// The response callback is registered before the dialog is posted, naming the Unity
			// object and method that should receive the response.
			messageBox.Call("setInputCallback",goName,methodName);
			activityContext.Call("runOnUiThread",new AndroidJavaRunnable(() =>
			{
				messageBox.Call("ShowWithResponse", title, body, objParams);
			}));
		}

		/// <summary>
		/// Only the first call looks up the bridge; later calls reuse the cached object and
		/// activity, so an activity change after that point is not picked up.
		/// </summary>
		private void SetContext() {
			if(messageBox == null) {
				using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
					activityContext = up.GetStatic<AndroidJavaObject>("currentActivity");
					using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
						if(plugin!=null) {
							messageBox = plugin.CallStatic<AndroidJavaObject>("instance");
							messageBox.Call("setContext",activityContext);
						}
					}
				}
			}
		}
	}
}
