/*
 * Public actions on an actor, each taking at most one Object, string, int, float or
 * AnimatorOverrideController argument. They spawn particle systems, sounds and prefabs, toggle
 * shooting and target ignoring, change weapons and skins, and drive GameController's spotlight
 * effect. LoopedPS and LoopedSA each track at most one looping instance. StopParticlesLoop and
 * StopSoundLoop need a matching Play call to have stored that instance first, since they use the
 * field without a null check.
 */
using UnityEngine;

namespace SynoRo
{
	public class ActorAnimationEvents : MonoBehaviour
	{
		[HideInInspector]
		public PSActor LoopedPS;

		[HideInInspector]
		public SoundActor LoopedSA;

		[Tooltip("It determines where the prefab will be spawned.")]
		[Header("SpawnPrefab")]
		public Transform spawnPoint;
		
		[Tooltip("The prefab to spawn in the spawn point")]
		public GameObject spawnPrefab;

		[Tooltip("Which Shooter Controllers will have their built-in weapon changed.")]
		[Header("ChangeBuiltInWeapon")]
		public ShooterController[] m_shooterControllers;

        [Tooltip("Audio Sources that can be used by PlaySoundFromAudioSource.")]
        [Header("PlaySoundFromAudioSource")]
        public AudioSource[] m_audioSources;
        
		public void Start()
		{
		}
		public void OnEnable()
		{
		}

		/// <summary>
		/// The argument must be a GameObject prefab with a ParticleSystem. Passing false to
		/// SetParent keeps the prefab's local transform under this actor.
		/// </summary>
		public void PlayParticleSystem(UnityEngine.Object o)
		{
			GameObject newps = Instantiate(o as GameObject);

			newps.transform.SetParent(gameObject.transform, false);

			// Only the first looping instance is tracked; later looping instances keep playing
			// untracked until the slot is cleared.
			if (newps.GetComponent<ParticleSystem>().loop && LoopedPS==null)
				LoopedPS = newps.GetComponent<PSActor>();
		}
		/// <summary>
		/// Stops the tracked looping system and frees the slot, so the next looping
		/// PlayParticleSystem can be tracked.
		/// </summary>
		public void StopParticlesLoop()
		{
			LoopedPS.StopParticles();
			LoopedPS = null;
		}
		public void PlaySound(UnityEngine.Object o)
		{
			// The clip plays in the gameplay audio group; a looping source is tracked only while
			// no other loop is held.
			GameObject newsa = AudioUtils.PlaySound(o as AudioClip, SynoRoRoot.AppSettings.m_audioGameplayGroup);
			AudioSource source = newsa.GetComponent<AudioSource>();
			if (source != null)
			{
				if (source.loop && LoopedSA == null)
				{
					LoopedSA = newsa.GetComponent<SoundActor>();
				}
			}
		}
		public void StopSoundLoop()
		{
			// Clearing LoopedSA lets the next looping PlaySound be tracked.
			LoopedSA.StopSound();
			LoopedSA = null;
		}
		public void PlayClip(string tag)
		{
			PlayClipsManager.PlayClip(tag, 10f, false);
		}
		public void PlayParticleSystemOnVechicle(UnityEngine.Object o)
		{
			GameObject newps = Instantiate(o as GameObject);
			// The instance is handed to the player vehicle at the point held by its PSActor, so
			// the prefab needs a PSActor component.
			GameController.Instance.PlayerVehicleController.AddParticleSystemAtSpecificPoint(newps, newps.GetComponent<PSActor>().point);
		}
		private void DoEnableShooting(bool bEnabled)
		{
			// Passing true includes inactive children, so shooters under disabled objects are
			// switched too.
			ShooterController[] shootControllers = GetComponentsInChildren<ShooterController> (true);
			for (int i = 0; i < shootControllers.Length; i++)
			{
				shootControllers[i].m_shootingEnabled = bEnabled;
			}
		}
		public void EnableShooting()
		{
			DoEnableShooting (true);
		}
		public void DisableShooting()
		{
			DoEnableShooting (false);
		}
		public void Player_DoIgnoreTargets(bool ignoreTargets)
		{
			// Gets the only passenger, as it is only used in endgame
			var player = GameController.Instance.PlayerVehicleController.Seats[SeatRole.Influencer].Passenger;
			// Does nothing when the influencer seat has no passenger or the aiming object has no
			// ShooterController.
			if (player != null)
			{
				var target = player.m_aimingGameObject;
				var shooterController = target.GetComponent<ShooterController>();
				if (shooterController != null)
				{
					shooterController.IgnoreTargets = ignoreTargets;
				}
			}
		}
		public void Player_IgnoreTargets()
		{
			Player_DoIgnoreTargets (true);
		}
		public void Player_DontIgnoreTargets()
		{
			Player_DoIgnoreTargets (false);
		}
		public void ResetWeaponCooldown()
		{
			// Unlike DoEnableShooting, this uses the default overload, which skips guns on
			// inactive objects.
			GunController[] guns = GetComponentsInChildren<GunController> ();
			for (int i = 0; i < guns.Length; i++)
			{
				guns[i].ResetWeaponCooldown();
			}
		}
		public void ChangeBuiltInWeapon(int builtInWeaponIndex)
		{
			// Only the shooters listed in m_shooterControllers are changed, and null entries are
			// skipped.
			foreach (var shooterController in m_shooterControllers)
			{
				if (shooterController != null)
				{
					shooterController.ChangeBuiltInWeapon(builtInWeaponIndex);	
				}
			}
		}

		public void ChangePlayerSkin(AnimatorOverrideController overrideController)
		{
			// Changes the driver seat's passenger; the influencer variant below does the same for
			// the influencer seat.
			GameController.Instance.PlayerVehicleController.Seats[SeatRole.Driver].Passenger
						  .ChangeSkin(overrideController);
		}
		
		public void ChangeInfluencerrSkin(AnimatorOverrideController overrideController)
		{
			GameController.Instance.PlayerVehicleController.Seats[SeatRole.Influencer].Passenger
						  .ChangeSkin(overrideController);
		}

        public void PlaySoundFromAudioSource(int audioSourceIndex)
        {
            // Out-of-range indices and null entries are ignored. For example, with two sources, -1
            // or 2 does nothing.
            if (audioSourceIndex >= 0 && audioSourceIndex < m_audioSources.Length && m_audioSources[audioSourceIndex] != null)
            {
                m_audioSources[audioSourceIndex].Play();
            }
        }
        
		public void SpawnPrefab(int path)
		{
			SpawnPrefab_Internal(spawnPrefab, path);
		}
		
		private void SpawnPrefab_Internal(GameObject prefab, int path)
		{
			// The prefab is deactivated during Instantiate so the copy starts inactive. Its Awake
			// and OnEnable then wait until it has been parented and activated. The prefab's own
			// state is restored afterwards.
			bool wasActive = prefab.activeSelf;
			prefab.SetActive (false);
            // Falls back to this actor's position when no spawn point is set; rotation is always
            // identity.
            Vector3 pos = spawnPoint != null ? spawnPoint.position : transform.position;
            GameObject spawnInstance = Instantiate (prefab, pos, Quaternion.identity);
#pragma warning disable 0252, 0253
            if (GameController.Instance.DefaultVisualLayer != null)
            {
                // The parent should always be the visual layer
                spawnInstance.transform.SetParent(GameController.Instance.DefaultVisualLayer.transform);
            }
            else
            {
                FENVEVEX.Log.Error("Gamecontroller doesn't have a default visual layer");
            }
#pragma warning restore 0252, 0253
            prefab.SetActive (wasActive);
			// Activated only after parenting, so its startup code sees the final hierarchy.
			spawnInstance.SetActive(true);

			// The path is set after activation; instances without an EnemyController ignore the
			// path argument.
			EnemyController enemyController = spawnInstance.GetComponentInChildren<EnemyController>();
			if (enemyController != null)
			{
				enemyController.Path = path;
			}
		}
		
		public void EnableSpotlight()
		{
			GameController.Instance.SpotlightEffect.enabled = true;
		}

		public void DisableSpotlight()
		{
			GameController.Instance.SpotlightEffect.enabled = false;
		}

		public void SetSpotlightDarknessIntensity_Smooth(float intensity)
		{
			// The Smooth and Immediate variants differ only in the smoothTransition flag passed to
			// the spotlight effect.
			GameController.Instance.SpotlightEffect.SetDarknessIntensity(intensity, smoothTransition: true);
		}
		
		public void SetSpotlightDarknessIntensity_Immediate(float intensity)
		{
			GameController.Instance.SpotlightEffect.SetDarknessIntensity(intensity, smoothTransition: false);
		}
	}
}
