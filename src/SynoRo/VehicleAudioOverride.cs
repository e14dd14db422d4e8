/*
 * Serializable pair of AudioClip fields for a vehicle, each given an inspector tooltip.
 */
using UnityEngine;
using System;

namespace SynoRo
{
	[Serializable]
	public struct VehicleAudioOverride
	{
		[Tooltip("Engine looping audio clip")]
		public AudioClip m_engineAudioClip;
		[Tooltip("Vehicle destroyed audio clip")]
		public AudioClip m_vehicleHitAudioClip;
	}
}
