/*
 * Asset holding one animator override skin per vehicle damage level.
 */
using UnityEngine;

namespace SynoRo
{
	public class Outfit : ScriptableObject
	{
		[Tooltip("Skin per vehicle's damage level. It's OK to assign the same skin to two different damage levels.")]
		public AnimatorOverrideController[] m_skinPerDamageLevel;
	}
}
