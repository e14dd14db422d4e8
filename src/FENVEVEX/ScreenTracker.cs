/*
 * Tracks screen names with an enabled tracker in a static dictionary whose keys alone matter;
 * IsScreenEnabled checks key presence.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FENVEVEX {
	public class ScreenTracker : MonoBehaviour {
		public string ScreenName;

		static Dictionary<string, int> openScreens = new Dictionary<string, int>();

		void OnEnable() {
			openScreens[ScreenName] = 1;
		}

		void OnDisable() {
			openScreens.Remove(ScreenName);
		}

		public static bool IsScreenEnabled(string name) {
			return openScreens.ContainsKey(name);
		}

	}
}
