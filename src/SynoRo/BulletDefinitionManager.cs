/*
 * A static registry of bullet definitions keyed by asset name. StaticInit builds one
 * BulletDefinition per entry of the config's Definitions/Bullets array, and it must run before
 * FindDefinition. FindDefinition throws KeyNotFoundException for unknown names, and duplicate IDs
 * make Dictionary.Add throw.
 */
using UnityEngine;
using System.Collections.Generic;
using FENVEVEX;

namespace SynoRo
{
	public static class BulletDefinitionManager
	{
		static BulletDefinitionManager()
		{
			Definitions = new Dictionary<string,BulletDefinition>();
		}

		public static Dictionary<string,BulletDefinition> Definitions { get; private set; }

		public static void StaticInit()
		{
			JSonArray array = new JSonArray( Config.GetObject("Definitions", "Bullets") as System.Collections.ArrayList );
			for ( int i = 0; i < array.Count(); i++ )
			{
				BulletDefinition bulletDefinition = ScriptableObject.CreateInstance<BulletDefinition>();
				bulletDefinition.InitializeFromJSon( array.GetJSO(i) );
				Definitions.Add( bulletDefinition.name, bulletDefinition );
			}
		}

		public static BulletDefinition FindDefinition( string definitionName )
		{
			return Definitions[definitionName];
		}
	}
}
