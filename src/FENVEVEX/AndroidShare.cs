/*
 * Shares text, or text with an image file, through a bridge object that SetContext looks up once
 * and caches along with the activity.
 */
namespace FENVEVEX {
	using UnityEngine;

	public class AndroidShare : IAppShare {
		private AndroidJavaObject HYHelperAndroid;
		private AndroidJavaObject activityContext;

		public AndroidShare() {}

		public override void Share(string shareText) {
			SetContext();
			HYHelperAndroid.Call("Share",shareText);
		}
		
		public override void ShareWithImage() {
			// Builds the path from persistentDataPath and ImageName; the file's existence is not
			// checked here, and Text supplies the accompanying message.
			string finalPath = Application.persistentDataPath + "/" + ImageName;
			SetContext();
			HYHelperAndroid.Call("ShareWithImage",Text,finalPath);
		}

		private void SetContext() {
			if(HYHelperAndroid == null) {
				using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
					activityContext = up.GetStatic<AndroidJavaObject>("currentActivity");
					using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
						if(plugin!=null) {
							HYHelperAndroid = plugin.CallStatic<AndroidJavaObject>("instance");
							HYHelperAndroid.Call("setContext",activityContext);
						}
					}
				}
			}
		}
	}
}
