/*
 * Explosion policy with three options: never, only on hit, or always.
 */
using UnityEngine;

namespace SynoRo
{
	public enum EnableExplosionOptions
	{
		Never,
		OnHit,
		Always
	};
}
