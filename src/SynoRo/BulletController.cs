using FENVEVEX;
using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// This MonoBehaviour controls a bullet's trajectory and behaviours as well as its life-time. A bullet instance is shot or thrown by a weapon.
	/// </summary>
	public abstract class BulletController : MonoBehaviour
	{
		// properties
		public BulletDefinition BulletDefinition { get; set; }
		/// <summary>
		/// Direction is flattened to the XY plane and normalised, and a zero vector falls back to
		/// right; the sprite's up axis is turned to face it.
		/// </summary>
		public Vector3 WorldDirection { get {return m_worldDirection;} set { m_worldDirection = value; m_worldDirection.z = 0.0f; m_worldDirection = Mathf.Approximately(m_worldDirection.magnitude, 0.0f) ? Vector3.right : m_worldDirection.normalized; transform.rotation = Quaternion.FromToRotation(Vector3.up, WorldDirection);} }
		public GameObject Target {get;set;}

		// inputs		
		[Tooltip("Audio Source for the Hit sound effect.")]
		public AudioSource m_hitAudioSource;
		[Tooltip("Audio Source for hitting the shield")]
		public AudioSource m_hitShieldAudioSource;

		// internal
		private Vector3 m_worldDirection = Vector3.right;

		protected const int MAX_NUM_HITS = 20;
		/// <summary>
		/// Buffers are static and shared by all bullets to avoid per-frame allocation, so results
		/// are only valid until the next query.
		/// </summary>
		protected static RaycastHit2D[] m_hits = new RaycastHit2D[MAX_NUM_HITS];
		protected const int MAX_NUM_OVERLAPS = 100;
		protected static Collider2D[] m_overlaps = new Collider2D[MAX_NUM_OVERLAPS];

		/// <summary>
		/// worldPositionStays is true, so the bullet keeps its spawn position while it follows the
		/// camera from then on.
		/// </summary>
		public virtual void Start()
		{
			// Child the bullet to the camera's transform to prevent movement jitter.
			transform.SetParent(GameController.Instance.Camera.transform, true);
		}

		public void Die()
		{
			Destroy(this.gameObject);
		}
	}
}
