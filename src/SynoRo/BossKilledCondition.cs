/*
 * Latches true once the boss's death event fires while its health is at or below zero; Start
 * subscribes only if a boss exists, and nothing here resets the flag.
 */
using UnityEngine;

namespace SynoRo {
	public class BossKilledCondition : BaseCondition
	{
		private bool m_conditionMet;
		
		// Use this for initialization
		void Start () {
			BossController boss =GameController.Instance.BossController;
			if(boss != null)
			{
				boss.Ev_die.AddListener(OnBossDied);
			}
		}
		
		public override bool Evaluate() {
			
			return m_conditionMet;
		}
		
		public void OnBossDied() {
			BossController boss = GameController.Instance.BossController;
			if(boss != null && boss.Health <= 0.0f) {
				m_conditionMet = true;
			}
		}
	}
}
