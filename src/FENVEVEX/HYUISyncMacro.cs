/*
 * Invokes actions on the numTimes-th Set call only; the counter is never reset.
 */
using UnityEngine;
using UnityEngine.Events;

namespace FENVEVEX {	
	public class HYUISyncMacro : MonoBehaviour {
		private int cont = 0;
		public int numTimes;
		public UnityEvent actions;
	
		public void Set () {
			cont++;
			if(cont == numTimes){
				actions.Invoke();
			}
		}
	}
}
