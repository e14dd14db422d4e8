/*
 * Fires once per turbo pickup: the TurboCollected event sets a flag, and the next Evaluate returns
 * true for it and then clears it.
 */
using UnityEngine;
using SynoRo;

namespace SynoRo {
	[System.Serializable]
	public class GetTurboCondition : BaseCondition
	{
		private bool m_conditionMet;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.TurboCollected.AddListener(OnTurboCollected);
		}
		
		public override bool Evaluate ()
		{
			if(m_conditionMet)
			{
				m_conditionMet = false;	
				return true;	
			}
			
			return m_conditionMet;
		}
		
		void OnTurboCollected(){
			m_conditionMet = true;
		}
	}
}
