using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// This script is intended to be the base script for controllers for character-entities that can take damage (e.g. sprite-based enemies and the player's vehicle).
	///
	/// The class should be registered as the listener of this character's Hitables.
	/// </summary>
	public abstract class BaseCharacterController : MonoBehaviour
	{
		/// <summary>
		/// Default ignores hits; subclasses apply damage.
		/// </summary>
		public virtual void OnHitableTookHit(Hitable hitable, float damage)
		{
		}

		/// <summary>
		/// Velocity in viewport space, in viewport units per second.
		/// </summary>
		public abstract Vector3 VelocityVS { get; }
	}
}
