/*
 * A reusable asset that pairs a vehicle prefab with optional physics, damage, skin and audio
 * overrides. InstantiateVehicle clones the prefab and applies each enabled override to the new
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SynoRo
{
	public class VehicleCustomization : ScriptableObject
	{
		public VehicleController m_vehiclePrefab;
		
		public bool m_overrideVehiclePhysics;
		public VehiclePhysicsOverride m_vehiclePhysicsOverride;
		
		public bool m_overrideVehicleDamage;
		public VehicleDamageOverride m_vehicleDamageOverride;
		
		public bool m_overrideVehicleSkin;
		public VehicleSkin m_vehicleSkin;

		public bool m_overrideVehicleAudio;
		public VehicleAudioOverride m_vehicleAudioOverride;
		
		/// <summary>
		/// The skin goes first, before the other overrides. Instantiate runs the clone's Awake, so
		/// the damage parts and seats already exist when ChangeSkin and the overrides read them.
		/// </summary>
		public VehicleController InstantiateVehicle(Vector3 position, Quaternion orientation)
		{
			VehicleController vehicleController = 
				Instantiate(m_vehiclePrefab, position, orientation) as VehicleController;

			if (vehicleController != null)
			{
				if (m_overrideVehicleSkin)
				{
					vehicleController.ChangeSkin(m_vehicleSkin);
				}

				if (m_overrideVehiclePhysics)
				{
					vehicleController.VehiclePhysics.ApplyOverride(m_vehiclePhysicsOverride);
				}

				if (m_overrideVehicleDamage)
				{
					vehicleController.VehicleDamage.ApplyOverride(m_vehicleDamageOverride);
				}

				if (m_overrideVehicleAudio)
				{
					vehicleController.VehicleAudio.ApplyOverride(m_vehicleAudioOverride);
				}
			}

			return vehicleController;
		}
	}
}
