/*
 * Counts obstacle kills in a spree. Each kill restarts the inherited timer, and Evaluate returns
 * true while the count has reached m_obstaclesToKill and the timer, ticked once per Evaluate, has
 * not passed time.
 */
using UnityEngine;

namespace SynoRo {
	public class ObstaclesKilledCondition : TimedCondition
	{
		public int m_obstaclesToKill = 1;
		private int m_killCount = 0;
		private bool m_killingSpree = false;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.ObstacleKilled.AddListener(OnObstacleKilled);
		}
		
		public override bool Evaluate(){
			if(GameController.Instance != null )
			{
				bool killedEnoughObstacles = false;
				if(m_killingSpree)
				{
					if(!TimerTick())
					{
						if(m_killCount >= m_obstaclesToKill)
						{
							killedEnoughObstacles = true;
						}
						else
						{
							//keep timer ticking
						}
					}
					else
					{
						//time over
						StopSpree();
					}
						
				}
				else
				{
					ResetTimer();
					killedEnoughObstacles = false;
				}
				
				return killedEnoughObstacles;
			}
		
			return false;
		}
		
		public void OnObstacleKilled()
		{
			ResetTimer();
			m_killingSpree = true;
			m_killCount++;
		}
		
		void StopSpree()
		{
			// When the timer expires the spree ends and counting restarts from zero; while no
			// spree runs, Evaluate holds the timer at zero.
			m_killCount = 0;
			m_killingSpree = false;
		}
	}
}
