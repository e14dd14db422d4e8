using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace SynoRo
{
	public class AppSettings : MonoBehaviour
	{
		[System.Serializable]
		public struct VictoryAndLossConditions
		{
			public float outOfFuelMaxDuration; 
			public float flippedOverMaxDuration;
			public float flippedOverMaxSpeed; 
		}

		public VictoryAndLossConditions m_victoryAndLossConditions;

		[Tooltip("How many Unity space units are equivalent to a meter?")]
		public float m_unitsPerMeter = 1f;

		[Tooltip("In levels with a boss in them, this is the player progress at the point right before the boss is spawned.")]
		public float m_playerProgressUpToBossFight = 0.6f;
		
		[Tooltip("The prefab for the gameplay camera.")]
		public FollowCamera m_gameplayCameraPrefab;
		
		[Tooltip("Under which percentage the fuel is considered as critical")]
		public float m_criticalFuelValue = 0.3f;

		[Tooltip("Under which percentage the turbo is considered as critical")]
		public float m_criticalTurboValue = 0.3f;
		
		[Tooltip("Default VehicleDamageDealer component for terrain GameObjects that do not have their own one.")]
		public VehicleDamageDealer m_defaultTerrainVehicleDamageDealer;

		[HYUnityLayer]
		public int m_playerBulletsLayer;
		[HYUnityLayer]
		public int m_enemyBulletsLayer;

		[SerializeField]
		private GameObject[] m_items;

		[HeaderAttribute("Audio")]
		public AudioMixerSnapshot m_audioGameplaySnapshot;
		public AudioMixerSnapshot m_audioPausedSnapshot;
		public AudioMixerGroup m_audioGameplayGroup;
		public AudioMixerGroup m_audioMusicGroup;
		
		[HeaderAttribute("PlayClips")]		
		public List<string> m_forcedPlayClipTags;

		public AudioMixerSnapshot m_genericAudioGameplaySnapshot { get; private set; }
		public AudioMixerSnapshot m_genericAudioPausedSnapshot { get; private set; }
		public AudioMixerGroup m_genericAudioGameplayGroup { get; private set; }
		public AudioMixerGroup m_genericAudioMusicGroup { get; private set; }

		private int m_detectionLayerMaskForPlayerBullet;
		private int m_detectionLayerMaskForEnemyBullet;

		public void Awake()
		{
			// Compute the detection masks for the raycast the BulletController uses.
			m_detectionLayerMaskForPlayerBullet = BuildDetectionLayerMask(m_playerBulletsLayer);
			// Masks are computed once in Awake, so collision matrix changes made at runtime are
			// not picked up.
			m_detectionLayerMaskForEnemyBullet = BuildDetectionLayerMask(m_enemyBulletsLayer);

			// The inspector references are copied into read-only properties so other code cannot
			// reassign them.
			m_genericAudioGameplaySnapshot  = m_audioGameplaySnapshot;
			m_genericAudioPausedSnapshot    = m_audioPausedSnapshot;
			m_genericAudioGameplayGroup     = m_audioGameplayGroup;
			m_genericAudioMusicGroup        = m_audioMusicGroup;
		}

		private static int BuildDetectionLayerMask(int bulletLayer)
		{
			// Detection is by default against everything except the bullets layer.
			int detectionLayerMask = 0;
			// Covers all 32 layers; a layer is included when the physics collision matrix lets it
			// collide with the bullet layer.
			for (int i = 0; i < 32; ++i)
			{
				if (!Physics2D.GetIgnoreLayerCollision(bulletLayer, i))
				{
					// i is always below 32, so the modulo never changes the shift.
					detectionLayerMask |= 1 << (i % 32);
				}
			}
			return detectionLayerMask;
		}

		// The layer mask is used in the dynamically created BulletController instead of a direct assignment in the prefab. This is because the BulletController are created by a weapons and there may be different weapons that create bullets & different entities that shoot such bullets. The detection should always be filtered against everything that does not belong to the creator's layer.
		public int GetDetectionLayerMaskForBulletLayer(int bulletLayer)
		{
			int detectionLayerMask;
			// Only the two configured bullet layers have precomputed masks.
			if (bulletLayer == m_playerBulletsLayer)
			{
				detectionLayerMask = m_detectionLayerMaskForPlayerBullet;
			}
			else if (bulletLayer == m_enemyBulletsLayer)
			{
				detectionLayerMask = m_detectionLayerMaskForEnemyBullet;
			}
			else
			{
				FENVEVEX.Log.Error("Unhandled case.");
				// Any other layer is logged as an error and falls back to the enemy bullet mask
				// instead of failing.
				detectionLayerMask = m_detectionLayerMaskForEnemyBullet;
			}
			return detectionLayerMask;
		}

		public GameObject GetItemByIndex(int index)
		{
			// No bounds check; an index outside the array throws.
			return m_items[index];
		}

	}
}
