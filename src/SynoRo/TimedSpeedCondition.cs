/*
 * True once the vehicle's local x velocity has stayed strictly between the minSpeed and maxSpeed
 * fractions of m_maxSpeed for longer than time; leaving that band resets the timer. With
 * m_maxSpeed 20 and the default fractions, the band runs from 0 to 10.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public class TimedSpeedCondition : TimedCondition
	{
		public float minSpeed = 0.0f;
		public float maxSpeed = 0.5f;
		
		public override bool Evaluate ()
		{
			if(GameController.Instance != null )
			{
				VehiclePhysics vehiclePhysics = GameController.Instance.PlayerVehicleController.VehiclePhysics;
				
				bool conditionMet = false;
				
				float vehicleSpeed = vehiclePhysics.LocalVelocity.x;
				
				if(((minSpeed * vehiclePhysics.m_maxSpeed) < vehicleSpeed) && ((maxSpeed * vehiclePhysics.m_maxSpeed) > vehicleSpeed)){
					conditionMet = TimerTick();
				}else{
					ResetTimer();
				}
				
				return conditionMet;
			}
		
			return false;
		}
	}
}
