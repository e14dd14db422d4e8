using UnityEngine;
using FENVEVEX;

namespace SynoRo
{
	/// <summary>
	/// Fire rate and bullet spread of one weapon definition.
	/// </summary>
	public class WeaponDefinition : ScriptableObject
	{
		public Gun m_gun = new Gun()
		{
			randomAngle = false,
			bulletsDispersionAngle = 0.0f,
			bulletsPerShot = BulletsPerShot.OneBullet,
			delayBetweenShots = 0.5f
		};

		/// <summary>
		/// Overwrites the defaults from one JSON entry. Enum.Parse throws on an unknown
		/// "BulletsPerShot" string, so a bad entry aborts loading.
		/// </summary>
		public void InitializeFromJSon( JSonObject json )
		{
			// The ID becomes the asset name, which the manager uses as the dictionary key.
			name = json.GetString("ID");
			m_gun.randomAngle = json.GetBool("RandomAngle");
			m_gun.bulletsDispersionAngle = json.GetFloat("BulletsDispersionAngle");
			m_gun.bulletsPerShot = (BulletsPerShot) System.Enum.Parse(typeof(BulletsPerShot), json.GetString("BulletsPerShot"));
			m_gun.delayBetweenShots = json.GetFloat("DelayBetweenShots");
		}

		[System.Serializable]
		public struct Gun
		{
			[Tooltip("If enabled, each shot is turned by a random angle within the dispersion angle.")]
			public bool randomAngle;

			[Tooltip("In degrees. The random spread of a shot, and the angle between the bullets of a three-bullet shot.")]
			public float bulletsDispersionAngle;

			public BulletsPerShot bulletsPerShot;

			[Tooltip("In seconds.")]
			public float delayBetweenShots;
		}
	}
}
