/*
 * Serializable difficulty tiers numbered Easy to Extreme from zero, with None set to -1.
 */
using System;

namespace SynoRo
{
	[Serializable]
	public enum ModuleDifficulty
	{
		Easy,
		Medium,
		Hard,
		Extreme,

		None = -1,
	}
}
