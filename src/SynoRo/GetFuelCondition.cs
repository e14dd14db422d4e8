/*
 * Fires once after fuel is collected, if the fuel before pickup was at or below m_factor of
 * capacity; Evaluate returns true a single time and then clears the flag. With capacity 100 and
 * factor 0.5, a pickup at 50 counts.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public class GetFuelCondition : BaseCondition
	{
		private bool m_conditionMet;
		public float m_factor = 0.5f;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.FuelCollected.AddListener(OnFuelCollected);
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
		
		void OnFuelCollected(float previousFuel){
			VehicleController playerController =GameController.Instance.PlayerVehicleController;
			
			if(previousFuel <= m_factor*playerController.m_fuelCapacity)
			{
				m_conditionMet = true;
			}
		}
	}
}
