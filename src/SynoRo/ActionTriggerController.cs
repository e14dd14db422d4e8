using System;
using UnityEngine;

namespace SynoRo
{
	/**
	 * This component is to be added to certain GameObjects that, when the player's
	 * vehicle hits them, result in certain actions being taken. E.g. a trigger could spawn
	 * enemies, initiate a boss battle, change the background speed, etc.
	 */
	public class ActionTriggerController : MonoBehaviour
	{
		/**
		 * Enumeration of possible enemy paths.
		 */
		public enum EnemyPath
		{
			/// <summary>
			/// Auto is -1 so the real paths can start at 0.
			/// </summary>
			Auto = -1,
			Path0 = 0,
			Path1,
			Path2,
			Path3,
			Path4,
			Path5
		};

		/**
		 * Whether the trigger locks, unlocks or leaves untouched the camera's vertical position.
		 */
		public enum ForcedCamera
		{
			Yes = 0,
			No = 1,
			DontChange = 2
		};

		/**
		 * Prefabs to instantiate when the trigger is fired.
		 * Note that you cannot specify their initial transform. Instead,
		 * the new GameObjects are supposed to position themselves as soon as they are
		 * instantiated (via an animation or whatever).
		 */
		[Tooltip(
			"Prefabs to instantiate when the trigger is fired. Note that you cannot specify their initial transform. Instead, the new GameObjects are supposed to position themselves as soon as they are instantiated (via an animation or whatever).")]
		public EnemiesSpawnSettings[] m_prefabsToInstantiate;

		/**
		 * GameObjects to enable when the trigger is fired.
		 */
		[Tooltip("GameObjects to enable when the trigger is fired.")]
		public GameObject[] m_gameObjectsToEnabled;

		/**
		 * Selects the path that the enabled enemies will use.
		 * This applies to all the GameObjects in @a gameObjectsToEnable that are enemies.
		 * Set it to Auto to let the game select a path automatically based
		 * on gameplay rules (e.g. current level, difficulty, etc.).
		 */
		[Tooltip(
			"Selects the path that the enabled enemies will use. This applies to all the GameObjects in Game Objects To Enable that are enemies. Set it to Auto to let the game select a path automatically based on gameplay rules (e.g. current level, difficulty, etc.).")]
		[HideInInspector]
		public EnemyPath m_enemyPath = EnemyPath.Auto;

		/**
		 * Selects the GameObject's built-in weapon.
		 * Note that, if it has more than one Shooter Controller,
		 * all of them will be changed. Set it to -1 to leave it with no weapon.
		 */
		[Tooltip(
			"Selects the GameObject's built-in weapon. Note that, if it has more than one Shooter Controller, all of them will be changed. Set it to -1 to leave it with no weapon.")]
		public int m_builtInWeapon;

		/**
		 * Camera settings to apply.
		 * Leave it empty if you don't want the trigger to change
		 * the camera settings.
		 */
		[Tooltip(
			"Camera settings to apply. Leave it empty if you don't want the trigger to change the camera settings.")]
		public CameraSettings m_cameraSettings;

		/**
		 * If set, the vertical position of the camera is locked to m_forcedCameraYPosition.
		 * If not set, the camera follows the target as usual.
		 */
		[Tooltip(
			"If set, the vertical position of the camera is locked to Locked Y Position. If not set, the camera follows the target as usual.")]
		public ForcedCamera m_forcedCameraY = ActionTriggerController.ForcedCamera.DontChange;

		/**
		 * Important: this value is relative to the trigger's Y coordinate.
		 */
		[Tooltip("Important: this value is relative to the trigger's Y coordinate.")]
		public float m_forcedCameraYPosition;

		/**
		 * Droppable Items settings to apply.
		 * Leave it empty if you don't want the trigger to change
		 * the camera settings.
		 */
		[Tooltip(
			"Droppable Items settings to apply. Leave it empty if you don't want the trigger to change the camera settings.")]
		public DroppableItemsSettings m_itemsSettings;
        
        [Tooltip("This causes all enemies to start moving off-screen and eventually go away. Enable this option at the end of enemy zones.")]
        public bool m_expelEnemies;

        [Tooltip("If enabled it will spawn the level boss when the trigger is touched.")]
        [Header("Level Boss")]
		public bool m_spawnLevelBoss;
		
		[Tooltip("Point of the hierarchy where the boss will be placed. Shoul have a Visual Layer.")]
		public Transform m_bossHierarchyPoint;

		private PlayClipsTrigger playClipsTrigger;
		private GameObject[] m_instantiatedPrefabs;

		[Serializable]
		public struct EnemiesSpawnSettings
		{
			public GameObject prefab;
			public Transform hierarchyPoint;
		}
		
		
		public void Awake()
		{
			// Note that prefabs are initialized first, in order to make them take the initial 
			// state of the GameObject (instead of the enabled state from the Inspector). 
			// This is important, since we can have
			// triggers fire animations on enemies, etc. We want the GameObject to make
			// the transition from the current state to the new state (e.g. rotate from X to Y),
			// not from the state at design time (rotation always set to (0, 0, 0)).
			
			foreach (GameObject go in m_gameObjectsToEnabled)
			{
				// Hidden at load so they only appear when the trigger fires.
				go.SetActive(false);
			}
			
			// One extra slot for the boss, kept last at index slotCount - 1.
			int slotCount = m_prefabsToInstantiate.Length + (m_spawnLevelBoss ? 1 : 0);
			m_instantiatedPrefabs = new GameObject[slotCount];
			for (int i = 0; i < m_prefabsToInstantiate.Length; i++)
			{
				if (m_prefabsToInstantiate[i].prefab == null)
				{
					// An empty prefab slot falls back to the level's rail enemy.
					m_prefabsToInstantiate[i].prefab = SynoRoRoot.LevelSettings.settings.m_railEnemy;
				}
				m_instantiatedPrefabs[i] = InstantiatePrefab(m_prefabsToInstantiate[i]);
			}

			if (m_spawnLevelBoss)
			{
				EnemiesSpawnSettings settings = new EnemiesSpawnSettings();
				settings.prefab = SynoRoRoot.LevelSettings.settings.m_bossPrefab;
				settings.hierarchyPoint = m_bossHierarchyPoint;
				GameObject boss = InstantiatePrefab(settings);
				m_instantiatedPrefabs[slotCount - 1] = boss;
				// Registers the boss and makes this trigger the end-of-level marker.
				GameController.Instance.ConfigureBoss(boss.GetComponentInChildren<BossController>(true));
				GameController.Instance.EndOfLevelMarker = this.gameObject;
			}

			playClipsTrigger = GetComponent<PlayClipsTrigger>();
		}

		/// <summary>
		/// Instantiates from an inactive prefab so the copy starts disabled and its Awake waits
		/// until the trigger fires; the prefab's own active flag is then put back.
		/// </summary>
		private GameObject InstantiatePrefab(EnemiesSpawnSettings spawnSettings)
		{
			GameObject instantiatedPrefab = null;
			bool wasActive = spawnSettings.prefab.activeSelf;
			spawnSettings.prefab.SetActive(false);
			instantiatedPrefab = Instantiate(spawnSettings.prefab);
			instantiatedPrefab.transform.SetParent(spawnSettings.hierarchyPoint);
			spawnSettings.prefab.SetActive(wasActive);
			return instantiatedPrefab;
		}

		private void EnablePrefabs()
		{
			for (int i = 0; i < m_instantiatedPrefabs.Length; i++)
			{
				m_instantiatedPrefabs[i].SetActive(true);
			}
			
			// Weapon and path are applied after activation, to objects that have already woken.
			AddEnemiesWeaponAndPath(m_instantiatedPrefabs);
		}

		private void EnableGameObjects()
		{
			for (int i = 0; i < m_gameObjectsToEnabled.Length; i++)
			{
				m_gameObjectsToEnabled[i].SetActive(true);
			}
			
			AddEnemiesWeaponAndPath(m_gameObjectsToEnabled);
		}

		/*
		 * according to the current configuration, sets an specific weapon and path to the enemies.
		 * @param: Array of GameObjects that could collide with the player's vehicle.
		 */
		private void AddEnemiesWeaponAndPath(GameObject[] enemies)
		{
			for (int i = 0; i < enemies.Length; i++)
			{
				ShooterController[] shooters = enemies[i].GetComponentsInChildren<ShooterController>();
				foreach (ShooterController shooter in shooters)
				{
					// -1 leaves the shooter with no weapon.
					shooter.ChangeBuiltInWeapon(m_builtInWeapon);
				}

				EnemyController ec = enemies[i].GetComponentInChildren<EnemyController>();
				if (ec != null)
				{
					// The inspector path setting is not read here. The full game always uses path
					// 0; otherwise level 0 uses path 4 and other levels take world minus one,
					// clamped to 0..5 (world 3 gives path 2).
					int pathToUse = 0;
					if (SynoRoRoot.IsFullGame)
					{
						pathToUse = 0;
					}
					else
					{
						pathToUse = SynoRoRoot.Loader.ActiveLevel == 0 ? 4 : Mathf.Clamp(SynoRoRoot.GetWorldByLevel(SynoRoRoot.Loader.ActiveLevel), 1, 6) - 1;
					}
					
					ec.Path = pathToUse;
				}
			}
		}

		private void ApplyCameraSettings()
		{
			FollowCamera cam = GameController.Instance.Camera;
			if (m_cameraSettings != null)
			{
				cam.Settings = m_cameraSettings;
			}

			if (m_forcedCameraY != ForcedCamera.DontChange)
			{
				bool forcedY = (m_forcedCameraY == ForcedCamera.Yes);
				// The locked height is relative to the trigger: a trigger at y=10 with offset 2
				// locks the camera at 12.
				cam.SetForcedY(forcedY, transform.position.y + m_forcedCameraYPosition);
			}
		}

		private void ApplyDroppableItemsSettings()
		{
			// Applied on every firing, even when no item settings are assigned.
			GameController.Instance.SetDroppableItemsSettings(m_itemsSettings);
		}

		private void CheckPlayClipsConditions()
		{
			if (playClipsTrigger != null && playClipsTrigger.EvaluateConditions())
			{
				playClipsTrigger.ExecuteTrigger();
			}
		}

        private void ExpelEnemies()
        {
            if (m_expelEnemies)
            {
                foreach (EnemyController ec in GameController.Instance.Enemies)
                {
                    // Destroyed or inactive enemies are skipped.
                    if (ec != null && ec.isActiveAndEnabled)
                    {
                        ec.Path = EnemyController.ExitPath;
                    }
                }
                
                BossController boss = GameController.Instance.BossController;
                if (boss != null && boss.isActiveAndEnabled)
                {
                    boss.Expel();
                }
            }
        }
		
		public void OnTriggerEnter2D(Collider2D otherCollider)
		{
			// Only collisions with the player will be taken into account
			VehicleController vehicleHit = otherCollider.gameObject.GetComponentInParent<VehicleController>();
			
			// Only the player's vehicle fires the trigger; enemies and bullets are ignored. There
			// is no one-shot guard, so entering again repeats every action.
			if (vehicleHit == GameController.Instance.PlayerVehicleController)
			{
				EnablePrefabs();
				EnableGameObjects();
				ApplyCameraSettings();
				ApplyDroppableItemsSettings();
				CheckPlayClipsConditions();
                ExpelEnemies();
			}
		}

		/**
		 * Draw some helpers in the editor.
		 */
		public void OnDrawGizmosSelected()
		{
			if (m_forcedCameraY == ForcedCamera.Yes)
			{
				// Shows the locked camera height in the scene view across the current view width.
				Camera camera = Camera.current.GetComponent<Camera>();
				float leftSide = camera.ViewportToWorldPoint(new Vector3(0, 0)).x;
				float rightSide = camera.ViewportToWorldPoint(new Vector3(1, 0)).x;
				Vector3 leftEnd = new Vector3(leftSide, transform.position.y + m_forcedCameraYPosition, camera.nearClipPlane);
				Vector3 rightEnd = new Vector3(rightSide, transform.position.y + m_forcedCameraYPosition, camera.nearClipPlane);
				Gizmos.color = Color.red;
				Gizmos.DrawLine(leftEnd, rightEnd);
			}
		}
	}
}
