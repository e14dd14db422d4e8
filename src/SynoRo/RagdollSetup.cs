/*
 * Serializable setup data for a named ragdoll. It holds two lists: particles, each flagged as
 * fixed or free, and angle constraints, each flagged as enabled or disabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FENVEVEX.ParticlePhysics;

namespace SynoRo
{
	[Serializable]
	public struct RagdollParticleSetup
	{
		public PPParticle particle; 
		public bool isFixed;
	}

	[Serializable]
	public struct RagdollAngleConstraintSetup
	{
		public PPAngleConstraint	angleConstraint;
		public bool					enabled;
	}
	
	[Serializable]
	public struct RagdollSetup
	{
		public string name;

		public List<RagdollParticleSetup>		particleSetups;
		public List<RagdollAngleConstraintSetup>	angleConstraintSetups;
	}	
}
