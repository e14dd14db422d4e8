/*
 * Reports a front flip combo of the chosen size once per detection: OnFrontFlip sets a flag and
 * the next Evaluate consumes it.
 */
using UnityEngine;

namespace SynoRo {
	public class FrontFlipCondition : BaseCondition
	{
		private bool m_conditionMet;
		private bool m_waitingForStart;
		public FrontFlipQty quantity = FrontFlipQty.One;
		
		[System.Serializable]
		public enum FrontFlipQty {
			One = 1,
			Two,
			ThreeOrMore
		};
		
		void Start() 
		{
			GameController.Instance.FrontFlipDetected.AddListener(OnFrontFlip);
		}
		
		public override bool Evaluate() 
		{
			if (m_conditionMet) {
				m_conditionMet = false;
				return true;
			}
			
			return m_conditionMet;
		}
		
		public void OnFrontFlip(int comboCount) {
			// After a match, callbacks whose combo exceeds the target are ignored, so one growing
			// combo does not match again; a combo at or below the target resumes analysis. Counts
			// above 3 clamp to ThreeOrMore.
			bool canAnalyzeFlips = !m_waitingForStart || !(comboCount > (int)quantity);
			
			if (canAnalyzeFlips) {
				m_waitingForStart = false;
				comboCount = Mathf.Clamp(comboCount, 1, 3);
				
				if (comboCount == (int)quantity) {
					m_waitingForStart = true;
					m_conditionMet = true;
				}
			}
		}

	}
}
