/*
 * Holds per-level references as a value struct: vehicle and outfit cosmetics, the influencer
 * weapon and in-game prefabs. One method clears only the in-game prefabs and another clears
 * everything. The struct is kept unserialized on a LevelSettings component.
 */
using UnityEngine;

namespace SynoRo
{
	[System.Serializable]
	public struct LevelSettingsData
	{
		public VehicleCustomization	m_vehicleCustomization;
		public Outfit				m_driverOutfit;
		public Outfit				m_influencerOutfit;
		public WeaponController		m_influencerWeaponPrefab;

		// Ingame resources
		public GameObject			m_bossPrefab;
		public GameObject			m_jokePrefab;
		public GameObject			m_screenPrefab;
		public int					m_liteWorld;
		public GameObject			m_railEnemy;

		/// <summary>
		/// m_liteWorld is an int and neither clear method changes it.
		/// </summary>
		public void ClearIngameResources()
		{	
			m_bossPrefab = null;
			m_screenPrefab = null;
			m_jokePrefab = null;
			m_railEnemy = null;
		}

		public void ClearAllResources()
		{
			ClearIngameResources ();
			
			m_vehicleCustomization = null;
			m_driverOutfit = null;
			m_influencerOutfit = null;
			m_influencerWeaponPrefab = null;
		}
	}

	public class LevelSettings : MonoBehaviour
	{
		/// <summary>
		/// Since the struct is a value type, a copy taken earlier keeps its references after the
		/// field is cleared.
		/// </summary>
		[System.NonSerialized]	public LevelSettingsData	settings;
	}
}
