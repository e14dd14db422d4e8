/*
 * Fires once on a good landing whose combo count equals m_comboFactor exactly; Evaluate returns
 * the latched flag a single time and resets it.
 */
using UnityEngine;

namespace SynoRo {
	public class GoodLandingCondition : BaseCondition
	{
		private bool m_conditionMet;
		public int m_comboFactor = 1;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.GoodLanding.AddListener(OnGoodLanding);
		}
		
		public override bool Evaluate() {
			if(m_conditionMet) {
				m_conditionMet = false;	
				return true;	
			}
			
			return m_conditionMet;
		}
		
		public void OnGoodLanding(int comboCount) {
			if(comboCount == m_comboFactor) {	
				m_conditionMet = true;
			}
		}		
	}
}
