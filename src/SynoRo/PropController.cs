using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// Prop controller.
	/// Handles what happens when the prop breaks (only partial behaviour is encoded in this script itself, 
	/// since it is too game specific and thus the game implementation should take care of it).
	/// <remarks>
	/// <para>The expected process upon breaking is:</para>
	/// <list type="number">
	/// <item><description><see cref="PropDamage"/> calls <see cref="PropController.Break"/>.</description></item>
	/// <item><description><see cref="PropController.Break"/> invokes <see cref="GameController.ObstacleKilled"/> and plays Break clip.</description></item>
	/// <item><description><see cref="GameController"/> listens to <see cref="GameController.ObstacleKilled"/> event and increments obstacle kill count, 
	///     plays feedback and destroys top prop portion if needed.</description></item>
	/// <item><description>Designer-set GameObjects are called/set-up from the listener, or when the break clip is playing (f.i. Animator.AddEvent).</description></item>
	/// <item><description>Break clip ends at an event that executes <see cref="PropController.Die"/>.</description></item>
	/// </list>
	/// </remarks>
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class PropController : MonoBehaviour 
	{
		[SerializeField, Tooltip("Whether it is considered to be ground or not. A vehicle that is in contact with ground can do a good landing, has *no* air control, charges its turbo, etc.")]
		private bool m_isGround;

		/// <summary>
		/// The animator is kept disabled until Break, so the prop stays static before it breaks.
		/// </summary>
		private Animator m_animator;     	/// <value>animator component reference</value>
									
		public AudioClip[] 	m_playerCollisionSounds;
		private AudioSource m_collisionAudioSource;

		/// <value>whether this prop can behave as ground (only called from <see cref="VehicleController.GroundingController"/>): 
		/// can land/be landed on, can drive on top, etc.</value>
		public bool IsGround 
		{ 
			get
			{ 
				return m_isGround; 
			} 
		}

		private void Awake() 
		{
			m_animator = GetComponent<Animator>();
			// AudioSource is not a required component. OnPlayerCollision assumes it is present
			// when sounds are assigned.
			m_collisionAudioSource = GetComponent<AudioSource>();

			// Disabling the animator at Awake stops any clip from playing until Break enables it.
			m_animator.enabled = false;
		}

		/// <summary>
		/// Breaks the current prop: notifies the game controller and plays the Break clip.
		/// </summary>
		public void Break()
		{
			// The event fires before the clip starts, so listeners run while the prop is still
			// intact.
			GameController.Instance.ObstacleKilled.Invoke();
			m_animator.enabled = true;
			m_animator.SetTrigger("Break");
		}


		/// <summary>
		/// Called at the end of break clip to get rid of the object.
		/// </summary>
		public void Die()
		{
			// This is expected to be called from an animation event at the end of the Break clip.
			// Without that event the prop is never removed.
			Destroy(gameObject);
		}

		public void OnPlayerCollision()
		{
			// An empty sound array plays nothing.
			if (m_playerCollisionSounds.Length > 0) 
			{
				int index = Random.Range(0, m_playerCollisionSounds.Length);
				// A new sound is skipped while one is already playing, so repeated contacts do not
				// stack.
				if(!m_collisionAudioSource.isPlaying) {
					m_collisionAudioSource.PlayOneShot(m_playerCollisionSounds[index]);
				}
			}
		}
	}
}
