/*
 * True while remaining fuel is strictly below factor times the vehicle's fuel capacity; with
 * capacity 100 and factor 0.5 it holds below 50.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public class FuelCondition : BaseCondition
	{
		public float factor = 0.5f;
		
		public override bool Evaluate ()
		{
			if(GameController.Instance != null )
			{
				VehicleController playerController =GameController.Instance.PlayerVehicleController;
				float remainingFuel = playerController.RemainingFuel;
				float capacityFuel = playerController.m_fuelCapacity;
				
				bool conditionMet =  factor*capacityFuel > remainingFuel?true:false;
				return conditionMet;
			}
		
			return false;
		}
	}
}
