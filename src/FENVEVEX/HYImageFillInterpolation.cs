using UnityEngine;
using UnityEngine.UI;

namespace FENVEVEX {	
	[RequireComponent(typeof(Image))]
	public class HYImageFillInterpolation : MonoBehaviour {
		
		private Image image;
		
		private float amountRemaining { get { return targetFill - image.fillAmount;  } }
		private float targetFill;
		private float fillPerUpdate = 0.00001f;
		
		void Awake() {
			image = GetComponent<Image>();
		}
		
		void OnEnable() {
			// When the image was made visible again, its fillAmount may be different.
			// A fix for this is to set the fillAmount to 0 when first become visible again and set the targetFill
			if(targetFill == 0f) {
				image.fillAmount = 0f;
			}
		}
		
		/// <summary>
		/// The fill only ever moves upward, gaining about a fifth of the remaining gap per second.
		/// From 0.5 toward 1 with deltaTime 0.02, one frame adds about 0.002.
		/// </summary>
		void Update () {
			if (image.fillAmount < targetFill) {
				image.fillAmount += fillPerUpdate * Time.deltaTime + amountRemaining * 0.2f * Time.deltaTime;
			}
		}
		
		/// <summary>
		/// The animation restarts from the previous target, not from wherever the fill had reached.
		/// </summary>
		public void Fill(float value) {
			// When we update the target fill to a different value we reset the current fill amount.
			if(image != null) {
				image.fillAmount = targetFill;
			}
			targetFill = value;
		}
	}
}
