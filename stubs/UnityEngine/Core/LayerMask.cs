// Stand-in for the Unity engine's LayerMask; layer names are set by the host (engine API used by src/; not the engine's code).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		internal static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			ResetNames();
		}

		internal static void ResetNames()
		{
			for (int i = 0; i < 32; i++)
			{
				s_Names[i] = "";
			}
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer > 31)
			{
				return "";
			}
			return s_Names[layer];
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
			{
				if (s_Names[i].Length > 0 && s_Names[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
