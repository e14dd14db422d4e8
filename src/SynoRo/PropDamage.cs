using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// Prop damage.
	/// Breaks the Prop if the vehicle goes fast enough when colliding with this prop.
	/// </summary>
	[RequireComponent(typeof(PropController))]
	public class PropDamage : MonoBehaviour 
	{
		private PropController m_propController;    /// <value><see cref="PropController"/> reference.</value>

		/// <summary>
		/// This threshold is compared against the relative speed along each contact normal, not the
		/// full speed.
		/// </summary>
		[Tooltip("Velocity at which this prop will break when it collides with the player. This is a relative velocity so it doesn't matter whether it is this prop or the collided object the one that is moving at this speed.")]
		public float m_breakVelocityPlayer = 1.0f;

		[Tooltip("Velocity at which this prop will break when it collides with any object other than the player. This is a relative velocity so it doesn't matter whether it is this prop or the collided object the one that is moving at this speed.")]
		[UnityEngine.Serialization.FormerlySerializedAs("m_breakVelocity")]
		public float m_breakVelocityOthers = 1.0f;

		/// <value>whether this prop is broken or not.</value>
		public bool IsBroken { get; private set; }

		public void Awake()
		{
			m_propController = GetComponent<PropController>();
		}

		// break this prop
		private void Break()
		{
			m_propController.Break();
			IsBroken = true;
		}

		// when Prop collides with other object
		public void OnCollisionEnter2D(Collision2D collision)
		{
			// Once broken, further collisions are ignored, so Break and the collision sound run at
			// most once per prop.
			if (!IsBroken)
			{
				bool isCollidingWithPlayer = CheckCollisionWithPlayer(collision);
				if (isCollidingWithPlayer) 
				{
					m_propController.OnPlayerCollision ();
				}
				// The player gets its own threshold, and anything else uses the other one.
				var breakVelocity = isCollidingWithPlayer ? m_breakVelocityPlayer : m_breakVelocityOthers;
				// check all contact points to determine if the velocity is high enough to break this prop
				for (var i = 0; i < collision.contacts.Length; ++i)
				{
					var point = collision.contacts[i];
					// Only the normal component counts. With a relative velocity of (3,0) against
					// a normal of (0,1), the value is 0 and the prop does not break.
					float breakingVelocity = Mathf.Abs(Vector2.Dot(collision.relativeVelocity, point.normal));
					if (breakingVelocity >= breakVelocity)
					{
						Break();
						// The first contact that reaches the threshold is enough.
						break;
					}
				}
			}
		}

		// checks if we collide with the player (or its boosters)
		private bool CheckCollisionWithPlayer(Collision2D collision)
		{
			bool checkedCollidingWithPlayer = false;
			// The lookup searches parent objects, so hitting a child collider of the vehicle still
			// counts as the player.
			var vehicle = collision.transform.GetComponentInParent<VehicleController>();
			if ((vehicle != null) && (vehicle == GameController.Instance.PlayerVehicleController)) 
			{
				checkedCollidingWithPlayer = true;
			}
			return checkedCollidingWithPlayer;
		}
	}
}
