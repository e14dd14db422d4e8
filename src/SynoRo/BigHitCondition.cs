/*
 * Tracks how much health the player vehicle lost to one chosen damage source within a sliding time
 * window, and reports a big hit once that sum reaches m_damagePercentage. Start subscribes to
 * VehicleTookDamage. Each matching event appends a timestamped health drop and adds it to
 * m_damageDone. Evaluate first removes entries older than m_time and subtracts them from the sum,
 * then compares the sum directly with m_damagePercentage.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SynoRo {
	[System.Serializable]
	public class BigHitCondition : BaseCondition
	{
		//damage source
		public VehicleDamage.DamageSource m_damageSource;
		
		//damage qty in percentage that is considered big hit
		public float m_damagePercentage;
		
		//time interval to count damage
		public float m_time;
		
		//damage times
		private LinkedList<DamageTime> m_damageTimes;
		
		//last player health
		private float m_lastHealth = 0f;
		
		//damage done by the enemy
		private float m_damageDone = 0f;
		
		//vehicle damage 
		private VehicleDamage m_vehicleDamage;
		
		/// <summary>
		/// One health drop and the Time.time at which it was recorded; entries are appended in time
		/// order, so the oldest sits first.
		/// </summary>
		private struct DamageTime{
			public float m_damageDelta;
			public float m_timeStamp;	
		}
		
		// Use this for initialization
		void Start () {
			m_damageTimes = new LinkedList<DamageTime>();
	
			m_vehicleDamage = GameController.Instance.PlayerVehicleController.VehicleDamage;
			// Baseline for the first delta; without it the first hit would be measured from zero.
			m_lastHealth = m_vehicleDamage.Health;
			
			GameController.Instance.VehicleTookDamage.AddListener (OnVehicleTookDamage);
		}
		
		public override bool Evaluate ()
		{
			if(GameController.Instance != null )
			{
				bool conditionMet = false;	
				CheckDamagesTimes();
				
				if(m_damageDone >= m_damagePercentage)
				{
					conditionMet = true;
				}
				
				return conditionMet;
			}
		
			return false;
		}
		
		void CheckDamagesTimes()
		{
			//clear damage
			while(m_damageTimes.First!=null && Time.time - m_damageTimes.First.Value.m_timeStamp > m_time)
			{
				// Entries are in time order, so removal stops at the first one still inside
				// m_time. Example: m_time 2, entries at 1.0 and 2.5, Time.time 3.2 removes only
				// the first.
				m_damageDone-=m_damageTimes.First.Value.m_damageDelta;
				m_damageTimes.RemoveFirst();
			}	
		}
		
		void OnVehicleTookDamage(int damageSource){
			VehicleDamage.DamageSource damageSrc = (VehicleDamage.DamageSource)damageSource;
			float currentHealth = m_vehicleDamage.Health;
			
			if(damageSrc == m_damageSource){
				DamageTime damageTime = new DamageTime() ;
				damageTime.m_damageDelta = m_lastHealth - currentHealth;
				damageTime.m_timeStamp = Time.time;
				
				m_damageTimes.AddLast(damageTime);
				
				m_damageDone = m_damageDone + damageTime.m_damageDelta;
			}		
			// Updated for every source, so a later matching hit counts only the drop since the
			// previous damage event of any kind.
			m_lastHealth = currentHealth;
		}
	}
}
