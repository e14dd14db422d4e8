/*
 * Decides whether the game ended for the configured cause. Fuel, flip and fall causes are read
 * from GameController's gameStatus on each Evaluate. Damage causes are set by OnVehicleTookDamage
 * when a hit leaves the vehicle destroyed. While m_conditionMet is true, Evaluate returns it
 * without reading gameStatus.
 */
using UnityEngine;

namespace SynoRo{
	[System.Serializable]
	public class GameOverCondition : BaseCondition
	{
		public enum GameOverConditionEnum{
			OutOfFuel,
			FlippedOver,
			DeathByBoss,
			DeathByEnemies,
			DeathByEnvironment,
			DeathByDynamicModule,
			DeathByFall,
			
		};
		
		public GameOverConditionEnum m_condition = GameOverConditionEnum.OutOfFuel;
		private VehicleDamage m_vehicleDamage;
		private bool m_conditionMet;
		/// <summary>
		/// Set by the BossAppeared event; it splits bullet deaths into DeathByEnemies before the
		/// boss appears and DeathByBoss after.
		/// </summary>
		private bool m_bossAppeared;
		
		// Use this for initialization
		void Start () {
			m_vehicleDamage = GameController.Instance.PlayerVehicleController.VehicleDamage;
			GameController.Instance.VehicleTookDamage.AddListener (OnVehicleTookDamage);
			GameController.Instance.BossAppeared.AddListener(() => m_bossAppeared = true);
		}
		
		public override bool Evaluate ()
		{
			if( GameController.Instance != null)
			{
				bool conditionMet = false;
				GameController controller =GameController.Instance;
								
				if(!m_conditionMet)
				{ 
					// The DeathBy damage causes have no case here, so they return false until the
					// damage handler sets m_conditionMet.
					switch(m_condition)
					{
						case GameOverConditionEnum.OutOfFuel:
							conditionMet = controller.gameStatus == GameController.GameStatus.OutOfFuel;	
						break;
						case GameOverConditionEnum.FlippedOver:
							conditionMet = controller.gameStatus == GameController.GameStatus.FlippedOver;	
						break;
						
						case GameOverConditionEnum.DeathByFall:
							conditionMet = controller.gameStatus == GameController.GameStatus.EnteredInstantDeathTrigger;	
						break;
					}
				}
				else
				{
					conditionMet = m_conditionMet;
				}
				
				return conditionMet;
			}
			
			return false;
		}
		
		void OnVehicleTookDamage(int damageSource){
			// Only a hit that leaves the vehicle destroyed classifies the death.
			if(m_vehicleDamage.IsDestroyed)
			{
				VehicleDamage.DamageSource damageSrc = (VehicleDamage.DamageSource)damageSource;
				switch(damageSrc)
				{
				case VehicleDamage.DamageSource.Bullet:
					if(m_condition == GameOverConditionEnum.DeathByEnemies && !m_bossAppeared)
					{
						m_conditionMet = true;	
					}
					else if(m_condition == GameOverConditionEnum.DeathByBoss && m_bossAppeared)
					{
						m_conditionMet = true;	
					}
					break;
				case VehicleDamage.DamageSource.DynamicScenery:	
					// Unlike the bullet case, these assignments also set m_conditionMet to false
					// when the configured cause differs; Pool damage counts as DeathByEnvironment.
					m_conditionMet =  m_condition == GameOverConditionEnum.DeathByDynamicModule?true:false;
					break;
				case VehicleDamage.DamageSource.Environment:	
					m_conditionMet =  m_condition == GameOverConditionEnum.DeathByEnvironment?true:false;
					break;
				case VehicleDamage.DamageSource.Pool:	
					m_conditionMet =  m_condition == GameOverConditionEnum.DeathByEnvironment?true:false;
					break;
					
			}
			}
		}
	}
}
