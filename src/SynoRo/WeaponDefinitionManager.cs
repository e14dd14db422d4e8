/*
 * Turns each entry of the Weapons array under Definitions in Config into a WeaponDefinition and
 * keeps it under its ID. StaticInit must run before FindDefinition, which WeaponController.Start
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using FENVEVEX;

namespace SynoRo
{
	/// <summary>
	/// Global registry of weapon definitions built from config, keyed by ID.
	/// </summary>
	public static class WeaponDefinitionManager
	{
		static WeaponDefinitionManager()
		{
			Definitions = new Dictionary<string,WeaponDefinition>();
		}

		public static Dictionary<string,WeaponDefinition> Definitions { get; private set; }

		public static void StaticInit()
		{
			JSonArray array = new JSonArray( Config.GetObject("Definitions", "Weapons") as System.Collections.ArrayList );
			for ( int i = 0; i < array.Count(); i++ )
			{
				WeaponDefinition weaponDefinition = ScriptableObject.CreateInstance<WeaponDefinition>();
				weaponDefinition.InitializeFromJSon( array.GetJSO(i) );
				// Dictionary.Add throws on a repeated ID, so the same ID appearing twice, or
				// StaticInit running a second time, stops loading.
				Definitions.Add( weaponDefinition.name, weaponDefinition );
			}
		}

		public static WeaponDefinition FindDefinition( string definitionName )
		{
			// The indexer throws KeyNotFoundException for an unknown name instead of returning
			// null.
			return Definitions[definitionName];
		}
	}
}
