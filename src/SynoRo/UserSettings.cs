//
// Unidad de Carrera Official - Version 2.0
//

using UnityEngine;

namespace SynoRo
{
    /// <summary>
    /// Global toggles for gameplay rules and cheats, read by other code as static fields. The
    /// initializers are the values in force when nothing is loaded.
    /// </summary>
    public static class UserSettings
    {
        public static bool m_outOfFuelEnabled = true;
        public static bool m_flippedOverEnabled = true;
        public static bool m_instantDeathTriggersEnabled = true;
        public static bool m_vehicleDestroyedEnabled = true;
        /// <summary>
        /// Fields without an initializer start false.
        /// </summary>
        public static bool m_unlockAllGamesEnabled;
        public static bool m_unlockAllLevelsEnabled;
        public static bool m_unlockAllItemsEnabled;
        public static bool m_playerTakesDamage = true;
        public static bool m_enemiesTakeDamage = true;
        public static bool m_autoSelectItems;
        public static bool m_isDemo = false;
        /// <summary>
        /// With the default "F0001" the demo counts as a full game, since SynoRoRoot tests for a
        /// leading 'F'.
        /// </summary>
        public static string m_demoGameID = "F0001";

        public static void StaticInit()
        {
            Load();
        }

        public static void Load()
        {
            // In the editor nothing is loaded, so the field initializers stay in force; elsewhere
            // the values come from the platform config.
            if (Application.isEditor)
            {
            }
            else
            {
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Calls are compiled only when UNITY_EDITOR is defined. This reads the same keys Save
        /// writes, each with its own default when the key is absent; the demo ID falls back to
        /// "G0000", which does not start with 'F'.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private static void LoadFromPrefs()
        {
            m_outOfFuelEnabled = PlayerPrefs_GetBool("OutOfFuelEnabled", defaultValue: true);
            m_flippedOverEnabled = PlayerPrefs_GetBool("FlippedOverEnabled", defaultValue: true);
            m_instantDeathTriggersEnabled = PlayerPrefs_GetBool("InstantDeathTriggersEnabled", defaultValue: true);
            m_vehicleDestroyedEnabled = PlayerPrefs_GetBool("VehicleDestroyedEnabled", defaultValue: true);
            m_unlockAllGamesEnabled = PlayerPrefs_GetBool("UnlockAllGamesEnabled", defaultValue: false);
            m_unlockAllLevelsEnabled = PlayerPrefs_GetBool("UnlockAllLevelsEnabled", defaultValue: false);
            m_unlockAllItemsEnabled = PlayerPrefs_GetBool("UnlockAllItemsEnabled", defaultValue: false);
            m_playerTakesDamage = PlayerPrefs_GetBool("PlayerTakesDamage", defaultValue: true);
            m_enemiesTakeDamage = PlayerPrefs_GetBool("EnemiesTakeDamage", defaultValue: true);
            m_isDemo = PlayerPrefs_GetBool("IsDemo", defaultValue: false);
            m_autoSelectItems = PlayerPrefs_GetBool("AutoSelectItems", defaultValue: false);
            m_demoGameID = PlayerPrefs.GetString("DemoGameID", "G0000");
        }

        private static void LoadFromConfig()
        {
            // When CheatsEnabled is false, the fields keep their current values. When true, every
            // field is overwritten from the current platform's CheatsConfig object.
            bool cheatsEnabled = FENVEVEX.Config.GetBool(FENVEVEX.Config.platformString, "CheatsEnabled");
            if ( cheatsEnabled )
            {
                var cheatConfig = new FENVEVEX.JSonObject( FENVEVEX.Config.GetObject(FENVEVEX.Config.platformString, "CheatsConfig") as System.Collections.Hashtable );
                m_outOfFuelEnabled = cheatConfig.GetBool("OutOfFuelEnabled");  
                m_flippedOverEnabled = cheatConfig.GetBool("FlippedOverEnabled");
                m_instantDeathTriggersEnabled = cheatConfig.GetBool("InstantDeathTriggersEnabled");
                m_vehicleDestroyedEnabled = cheatConfig.GetBool("VehicleDestroyedEnabled");
                m_unlockAllGamesEnabled = cheatConfig.GetBool("UnlockAllGamesEnabled");
                m_unlockAllLevelsEnabled = cheatConfig.GetBool("UnlockAllLevelsEnabled"); 
                m_unlockAllItemsEnabled = cheatConfig.GetBool("UnlockAllItemsEnabled"); 
                m_playerTakesDamage = cheatConfig.GetBool("PlayerTakesDamage");
                m_enemiesTakeDamage = cheatConfig.GetBool("EnemiesTakeDamage");
                m_isDemo = cheatConfig.GetBool("IsDemo"); 
                m_autoSelectItems = cheatConfig.GetBool("AutoSelectItems");
                m_demoGameID = cheatConfig.GetString("DemoGameID");
            }
        }

        /// <summary>
        /// Writes all twelve settings to PlayerPrefs under the keys LoadFromPrefs reads, so a save
        /// followed by that load restores every value.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs_SetBool("OutOfFuelEnabled", m_outOfFuelEnabled);
            PlayerPrefs_SetBool("FlippedOverEnabled", m_flippedOverEnabled);
            PlayerPrefs_SetBool("InstantDeathTriggersEnabled", m_instantDeathTriggersEnabled);
            PlayerPrefs_SetBool("VehicleDestroyedEnabled", m_vehicleDestroyedEnabled);
            PlayerPrefs_SetBool("UnlockAllGamesEnabled", m_unlockAllGamesEnabled);
            PlayerPrefs_SetBool("UnlockAllLevelsEnabled", m_unlockAllLevelsEnabled);
            PlayerPrefs_SetBool("UnlockAllItemsEnabled", m_unlockAllItemsEnabled);
            PlayerPrefs_SetBool("PlayerTakesDamage", m_playerTakesDamage);
            PlayerPrefs_SetBool("EnemiesTakeDamage", m_enemiesTakeDamage);
            PlayerPrefs_SetBool("IsDemo", m_isDemo);
            PlayerPrefs_SetBool("AutoSelectItems", m_autoSelectItems);
            PlayerPrefs.SetString("DemoGameID", m_demoGameID);
        }

        private static bool PlayerPrefs_GetBool(string key, bool defaultValue)
        {
            // PlayerPrefs has no bool type, so bools are stored as ints: any nonzero value reads
            // as true, and a missing key returns the default as 1 or 0.
            return PlayerPrefs.GetInt(key, (defaultValue ? 1 : 0)) != 0;
        }

        private static void PlayerPrefs_SetBool(string key, bool value)
        {
            // Writes 1 for true and 0 for false.
            PlayerPrefs.SetInt(key, (value ? 1 : 0));
        }
    }
}
