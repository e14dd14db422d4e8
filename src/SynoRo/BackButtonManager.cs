using UnityEngine;

namespace SynoRo
{
	public class BackButtonManager : MonoBehaviour {

		// Use this for initialization
		void Start () {
			if(Application.platform != RuntimePlatform.Android)
				Destroy(this);
		}
		
		// Update is called once per frame
		void Update () {
			if(Input.GetKeyUp(KeyCode.Escape) && BackButtonProxy.numButtons == 0)
			{
				goToBackground();
			}
		}

		void goToBackground()
		{
			#if UNITY_ANDROID
			{
				AndroidJavaClass myPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject activity = myPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				activity.Call<bool>("moveTaskToBack", true);
			}
			#endif
		}
	}
}
