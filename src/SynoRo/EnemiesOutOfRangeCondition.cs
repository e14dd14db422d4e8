/*
 * Times how long enemies exist while the passenger in the Influencer seat has no nearby targets,
 * and returns true once that lasts longer than the inherited time; any other state resets the
 * timer.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public class EnemiesOutOfRangeCondition : TimedCondition
	{
		public override bool Evaluate ()
		{
			if(GameController.Instance != null && GameController.Instance.Enemies != null)
			{
				VehicleController playerController = GameController.Instance.PlayerVehicleController;
				PassengerController passengerController = playerController.Seats[SeatRole.Influencer].Passenger as PassengerController;
				
				if(GameController.Instance.Enemies.Count > 0 && passengerController != null && ! passengerController.ShooterController.HasNearbyTargets ) 
				{
					return TimerTick();
				}
				else
				{
					ResetTimer();	
					return false;
				}
			}
		
			return false;
		}
	}
}
