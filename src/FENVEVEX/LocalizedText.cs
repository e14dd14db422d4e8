/*
 * A Text whose authored text is a localization key, saved on Awake and rendered localized on each
 * enable in play mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace FENVEVEX {
	public class LocalizedText : Text {
		[System.Serializable]
		protected class PrefixKey {
			public string prefix;
			public string key;
		}
		[SerializeField]
		private List<PrefixKey> parameters;
		
		private string originalKey;

		protected override void Awake() {
			base.Awake();
			if (Application.isPlaying) {
				originalKey = this.text;
			}
		}
		
		protected override void OnEnable() {
			base.OnEnable();
			if (Application.isPlaying) {
				FormatText();
			}
		}
		
		private void FormatText() {
			// Config values for each prefix/key pair become format arguments in list order.
			if (parameters.Count > 0) {
				List<string> rendererParams = new List<string>();
				foreach(PrefixKey param in parameters) {
					rendererParams.Add(Config.GetString(param.prefix, param.key));
				}
				this.text = FENVEVEX.Localization.Format(originalKey, rendererParams.ToArray());
			} else {
				this.text = FENVEVEX.Localization.GetString(originalKey);
			}

		}

		/// <summary>
		/// Leaves originalKey alone, so the next enable restores the saved key's text.
		/// </summary>
		public string LocText {
			set {
				this.text = FENVEVEX.Localization.GetString(value);
			}
		}
	}
}
