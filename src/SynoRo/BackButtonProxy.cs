/*
 * On Android, releasing Escape clicks the Button this sits on, and the static count of enabled
 * proxies lets BackButtonManager skip sending the app to the background while any proxy is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SynoRo
{
	[RequireComponent(typeof(Button))]
	public class BackButtonProxy : MonoBehaviour {

		Button backButton;
		public static int numButtons = 0;

		// Use this for initialization
		void Start () {
			if(Application.platform != RuntimePlatform.Android)
				Destroy(this);
			else
				backButton = GetComponent<Button>();
		}
		
		void OnEnable() {
			++numButtons;
		}

		void OnDisable() {
			--numButtons;
		}

		void LateUpdate() {
			if (Input.GetKeyUp (KeyCode.Escape))
				backButton.onClick.Invoke ();
		}
	}
}
