using UnityEngine;

namespace SynoRo
{
	/**
	 * Instantiates the global and local prefabs and applies the level settings in use.
	 * Unity allows static constructors and this class relies on one.
	 */
	public static class StaticConstruct
	{
		private const string GlobalsPrefabName = "Globals";
		private const string LocalsPrefabName = "Locals";

		static StaticConstruct()
		{
			// Instantiate globals and locals and set focus on them
			GameObject globalsScenePrefab = InstantiatePrefab(GlobalsPrefabName, true);
			GameObject localsScenePrefab = InstantiatePrefab(LocalsPrefabName, false);

			// Apply the level settings in use
			LevelSettings globalLevelSettings = globalsScenePrefab.GetComponent<LevelSettings>();
			DefaultLevelSettings localLevelSettings = localsScenePrefab.GetComponent<DefaultLevelSettings>();

			if (globalLevelSettings != null && localLevelSettings != null
				&& localLevelSettings.m_settingsInUse >= 0 && localLevelSettings.m_settingsInUse < localLevelSettings.m_settings.Length)
			{
				LevelSettingsData settingsData = localLevelSettings.m_settings[localLevelSettings.m_settingsInUse];
				globalLevelSettings.settings = settingsData;

				if (SynoRoRoot.Loader != null)
				{
					// Each lite world covers 5 levels, starting at 1. For example, m_liteWorld 1
					// gives level 1, and 3 gives level 11.
					SynoRoRoot.Loader.ActiveLevel = (settingsData.m_liteWorld - 1) * 5 + 1;
				}
			}

			Object.Destroy(localsScenePrefab);
		}

		/**
		 * Forces the static constructor to be called.
		 */
		public static void ForceInit()
		{
		}

		private static GameObject InstantiatePrefab(string prefabName, bool dontDestroyOnLoad)
		{
			GameObject prefabObj = (GameObject)Resources.Load(prefabName, typeof(GameObject));
			GameObject prefabInstance = Object.Instantiate(prefabObj);
			// Each instance is named after its prefab.
			prefabInstance.name = prefabName;

			if (dontDestroyOnLoad)
			{
				Object.DontDestroyOnLoad(prefabInstance);
			}

			return prefabInstance;
		}
		
	}


}
