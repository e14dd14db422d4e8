// Stand-in for the Unity engine's RuntimeAnimatorController, AnimatorOverrideController and StateMachineBehaviour
// (engine API used by src/; not the engine's code). Controllers are assets the host makes with their constructors;
// StateMachineBehaviour callbacks are called by the host, as the state machine would.

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
