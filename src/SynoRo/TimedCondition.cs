/*
 * Adds frame time on each TimerTick call and reports true once the total strictly exceeds time;
 * ResetTimer restarts from zero.
 */
using UnityEngine;

namespace SynoRo {
	[System.Serializable]
	public abstract class TimedCondition : BaseCondition {
		private float _currentTime = 0f;
		public float time = 0;
		
		public bool TimerTick(){
			_currentTime+=Time.deltaTime;
			return _currentTime>time?true:false;
		}
		
		public void ResetTimer(){
			_currentTime = 0;
		}
	}
}
