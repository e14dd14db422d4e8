/*
 * A serialized holder for an array of level settings data plus an integer m_settingsInUse.
 */
using UnityEngine;

namespace SynoRo
{
    public class DefaultLevelSettings : MonoBehaviour {

        public LevelSettingsData[] m_settings;
        public int m_settingsInUse;

    }
}
