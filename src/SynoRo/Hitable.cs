/*
 * Scales each incoming hit by a per-object damage multiplier and passes the scaled damage to the
 * listener controller, or logs a warning when no listener is set.
 */
using UnityEngine;

namespace SynoRo
{
	public class Hitable : MonoBehaviour
	{
		public BaseCharacterController Listener { get; set; }

		[Tooltip("Multiplies the damage dealt by bullets. Set to 1 to take normal damage, 0 to take no damage at all, 0.5 to take half the damage and so on.")]
		public float m_damageMultiplier = 1.0f;
		public bool IsInvulnerable
		{
			get
			{
				// A multiplier of zero, within float tolerance, marks the object invulnerable; the
				// laser beam stops at such objects.
				return Mathf.Approximately( m_damageMultiplier, 0.0f );
			}
		}

		public void TakeHit(float damage)
        {
            if( Listener != null )
			{
				// Example: 10 damage with a multiplier of 0.5 reports 5 to the listener.
				float damageDealt = damage * m_damageMultiplier;
				Listener.OnHitableTookHit( this, damageDealt );
			}
			else
			{
				Debug.LogWarningFormat("Hitable component on GameObject {0} does not have a listener. Either set the listener properly or remove this Hitable component if you don't need it.", gameObject);
			}
        }
	}
}
