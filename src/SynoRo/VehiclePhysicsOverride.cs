/*
 * Serializable bundle of per-vehicle physics tuning, covering gravity scale, speed limits, engine
 * torque with a reverse multiplier, tilt control torque and angular speed, turbo particles, and
 * landing halo particle systems. Tooltips state the units in the inspector, and gravityScale and
 * the halo array are the only fields without one.
 */
using System;
using UnityEngine;

namespace SynoRo
{
	[Serializable]
	public struct VehiclePhysicsOverride
	{
		public float			gravityScale;

		[Tooltip("Maximum speed (world units/second).")]
		public float			maxSpeed;

		[Tooltip("Never exceed speed (in world units/second). This speed is almost never exceeded, only the turbo can exceed it but only temporarily.")]
		public float			neverExceedSpeed;

		[Tooltip("The engine power. It determines the acceleration of the vehicle.")]
		public float			engineTorque;
		[Tooltip("Engine power *multiplier* when going in reverse.")]
		public float			engineTorqueFactorInReverse;
		
		[Tooltip("Particle System for the turbo.")]
		public PSActor			turboParticles;

		[Tooltip("This controls the angular acceleration of the tilt control.")]
		public float			tiltControlTorque;
		[Tooltip("In degrees per second.")]
		public float			tiltControlMaxAngularSpeed;

		public ParticleSystem[] goodLandingHaloParticles;
	}
}
