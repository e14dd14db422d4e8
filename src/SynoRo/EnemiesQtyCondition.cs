/*
 * True when at least m_enemiesCount enemies lie inside the camera's safe frame; the total enemy
 * count is checked first, so the per-enemy screen test is skipped when too few exist.
 */
using UnityEngine;

namespace SynoRo {
	public class EnemiesQtyCondition : BaseCondition
	{
		public int m_enemiesCount=1;
		
		public override bool Evaluate ()
		{
			bool conditionMet = false;
			
			if(GameController.Instance != null  && GameController.Instance.Enemies!=null && GameController.Instance.Enemies.Count >= m_enemiesCount)
			{
				int enemiesInScreen = 0;
				
				foreach (EnemyController enemy in GameController.Instance.Enemies)
				{
					if(GameController.Instance.Camera.IsInSafeframe(enemy.transform.position))
					{
						enemiesInScreen++;
					}
				}
				
				conditionMet = enemiesInScreen >= m_enemiesCount;
			}
		
			return conditionMet;
		}
	}
}
