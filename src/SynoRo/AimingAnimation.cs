/*
 * Drives an Animator state's playback position from a float parameter, so the state's clip acts as
 * a pose lookup by angle rather than a timed animation.
 */
using UnityEngine;

namespace SynoRo
{
	public class AimingAnimation : StateMachineBehaviour
	{
		private int parameterHash;
		[SerializeField]
		private string parameterName = "Aim";
        
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			parameterHash = Animator.StringToHash(parameterName);
		}
        
		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			SetAnimationTimeFromAngle(animator, stateInfo, layerIndex);
		}
		
		private void SetAnimationTimeFromAngle(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			float normalisedAngle = animator.GetFloat(parameterHash) / 360.0f;
			// Calling Play on every update holds the clip at Aim/360, e.g. 90 gives normalized
			// time 0.25, instead of letting it advance.
			animator.Play(stateInfo.fullPathHash, layerIndex, normalisedAngle);
		}
	}
}
