/*
 * Aiming modes: no aim, aim at the target's current position, or aim at a predicted position.
 */
using UnityEngine;

namespace SynoRo
{
	public enum AimType
	{
		None,

		CurrentTargetPosition,
		PredictedTargetPosition
	};
}
