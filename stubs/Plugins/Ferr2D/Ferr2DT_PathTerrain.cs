// Stand-in for the Ferr2D terrain plugin's Ferr2DT_PathTerrain (a component type only: src looks it up,
// the terrain's mesh and colliders are the level's).
using UnityEngine;

namespace Ferr
{
	public class Ferr2DT_PathTerrain : MonoBehaviour
	{
	}
}
