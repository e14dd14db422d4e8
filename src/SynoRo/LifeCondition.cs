/*
 * Compares the life of the part that determines vehicle life with m_lifeFactor times its initial
 * life, checking either below or above. The first check that holds only arms an overtime phase.
 * After that, Evaluate reports the comparison once at least a second has built up and the vehicle
 * is not wrecked.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public class LifeCondition : BaseCondition
	{
		public enum LifeValueCondition{
			LowerThanFactor,
			GreaterThanFactor
		};
		
		public LifeValueCondition m_valueCondition = LifeValueCondition.LowerThanFactor;
		public float m_lifeFactor = 0.5f;
		bool m_isOvertime;
		float m_overTime;
		
		public override bool Evaluate ()
		{			
			if(GameController.Instance != null )
			{
				bool conditionMet=false;
				
				if(!m_isOvertime){
					m_isOvertime = CheckLife();
				}
				else{
					m_overTime+=Time.deltaTime;
					// Neither m_overTime nor m_isOvertime is reset here, so after the first second
					// every call checks life again.
					if(m_overTime>=1.0f){
						if(!GameController.Instance.PlayerVehicleController.IsWrecked){
							conditionMet = CheckLife();
						}
					}
				}
				
				return conditionMet;
			}
		
			return false;
		}
		
		private bool CheckLife()
		{
			VehicleController playerController = GameController.Instance.PlayerVehicleController;	
			DamageablePart part = playerController.VehicleDamage.m_lifeDeterminedByPart;
			float remainingLife = part.Life;
			float initialLife = part.InitialLife;
			bool conditionMet;
			
			if(m_valueCondition==LifeValueCondition.LowerThanFactor)
			{
				conditionMet = m_lifeFactor*initialLife > remainingLife?true:false;
			}else
			{
				conditionMet = m_lifeFactor*initialLife < remainingLife?true:false;
			}
			
			return conditionMet;
		}
	}
}
