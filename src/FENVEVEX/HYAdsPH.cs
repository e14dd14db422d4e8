/*
 * Shows a placeholder ad: while the component is enabled, OnGUI draws a top button that reports
 * finished and a bottom 250-pixel button that reports skipped. ShowFakeAd enables the component,
 * waits frames until either button is pressed, then disables it, leaving bSkipped set for the
 * caller.
 */
using System.Collections;
using UnityEngine;

namespace FENVEVEX {
	public class HYAdsPH : MonoBehaviour {

        private bool bExit;
		public bool bSkipped;

		void OnGUI() {
			if (GUI.Button(new Rect(0, 0, Screen.width, Screen.height - 250), "Ad Placeholder. Send video finished.")) {
				bExit = true;
				bSkipped = false;
			}
			if (GUI.Button(new Rect(0, Screen.height - 250, Screen.width, 250), "Send video skipped.")) {
                bExit = true;
				bSkipped = true;
            }
		}

        public IEnumerator ShowFakeAd() {
			bExit = false;
			enabled = true;
			while(!bExit) {
				yield return null;
			}
			enabled = false;
        }


	}
}
