/*
 * Set when turbo is pressed with no turbo left. Evaluate keeps returning true while RemainingTurbo
 * stays at or below zero, and clears the flag once turbo is refilled.
 */
using UnityEngine;
using SynoRo;

namespace SynoRo {
	[System.Serializable]
	public class InputWithoutTurboCondition : BaseCondition
	{
		private bool m_conditionMet;
		
		private VehiclePhysics m_vehiclePhysics;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.TurboUsedWhileOutOfTurbo.AddListener(OnTurboInput);
			m_vehiclePhysics = GameController.Instance.PlayerVehicleController.VehiclePhysics;
		}
		
		public override bool Evaluate ()
		{
			if(m_conditionMet)
			{
				m_conditionMet = m_vehiclePhysics.RemainingTurbo <= 0;
			}
			
			return m_conditionMet;
		}
		
		void OnTurboInput(){
			m_conditionMet = true;
		}
	}
}
