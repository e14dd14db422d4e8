/*
 * Names the physics layer that terrains under this plane should use, offers it as a layer index
 * and a one-bit mask, and can check child path terrains against it.
 */
using Ferr;
using UnityEngine;

namespace SynoRo
{
    public class GameplayPlane : MonoBehaviour
    {
        [HYUnityLayer]
        public int m_terrainLayer;

        public int TerrainLayer
        {
            get { return m_terrainLayer; }
        }

        /// <summary>
        /// Layer 8 gives mask 1 &lt;&lt; 8 = 256.
        /// </summary>
        public int TerrainLayerMask
        {
            get { return 1 << m_terrainLayer; }
        }

        public void Start()
        {
        }

        /// <summary>
        /// Logs one error for each Ferr2DT_PathTerrain on this object or its active children whose
        /// layer differs from the configured one.
        /// </summary>
        void CheckTerrains()
        {
            var terrains = gameObject.GetComponentsInChildren<Ferr2DT_PathTerrain>();

            foreach (var terrain in terrains)
            {
                if (terrain.gameObject.layer != m_terrainLayer)
                {
                    Debug.LogErrorFormat("Terrain '{0}' is in layer {1} but the gameplay plane '{2}' that contains the terrain has its Terrain Layer property set to {3}. Please change the terrain's layer.",
                        terrain.gameObject.name,
                        LayerMask.LayerToName(terrain.gameObject.layer),
                        gameObject.name,
                        LayerMask.LayerToName(m_terrainLayer)
                        );
                }
            }
        }
    }
}
