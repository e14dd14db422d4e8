/*
 * Contract with paired add and remove calls, each taking a UnityEventBase instance.
 */
using UnityEngine.Events;

namespace FENVEVEX {

	public interface EventHubBase
	{
		void RemoveListener (UnityEventBase baseEv);
		void AddListener (UnityEventBase baseEv);
	}
}
