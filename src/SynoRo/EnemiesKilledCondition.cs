using UnityEngine;

namespace SynoRo {
public class EnemiesKilledCondition : TimedCondition
	{
		public int m_enemiesToKill = 1;
		private int m_killCount = 0;
		private bool m_killingSpree = false;
		
		// Use this for initialization
		void Start () {
			GameController.Instance.EnemyKilled.AddListener(OnEnemyKilled);
		}
		
		/// <summary>
		/// True only while a spree is live, the timer has not run out and the count has reached the
		/// target.
		/// </summary>
		public override bool Evaluate(){
			if(GameController.Instance != null )
			{
				bool killedEnoughEnemies = false;
				if(m_killingSpree)
				{
					if(!TimerTick())
					{
						if(m_killCount >= m_enemiesToKill)
						{
							killedEnoughEnemies = true;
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
					killedEnoughEnemies = false;
				}
				
				return killedEnoughEnemies;
			}
		
			return false;
		}
		
		/// <summary>
		/// Each kill restarts the timer, so kills only need to be less than time apart.
		/// </summary>
		public void OnEnemyKilled()
		{
			ResetTimer();
			m_killingSpree = true;
			m_killCount++;
		}
		
		void StopSpree()
		{
			m_killCount = 0;
			m_killingSpree = false;
		}
	}
}
