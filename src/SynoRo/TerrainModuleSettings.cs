using System.Collections.Generic;
using UnityEngine;

namespace SynoRo
{
	/// <summary>
	///  This ScriptableObject class holds the data of a module for us to layout later on.
	/// </summary>
	public class TerrainModuleSettings : ScriptableObject {

		[Tooltip ("The reference to the prefab of this Module")]
		public GameObject module;

		[Tooltip ("The difficulty of this Module")]
		public ModuleDifficulty modDifficulty;

		[Tooltip ("The type of this Zone")]
		public ZoneType zoneType;

		[Tooltip ("The frequency of this Module")]
		public int frequency = 1;

		[Tooltip ("The type/s of this Module")]
		public List<string> tags = new List<string>();

	}
}
