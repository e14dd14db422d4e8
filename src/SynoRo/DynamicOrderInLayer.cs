/*
 * Shifts the sorting order of every Renderer under this object, inactive ones included, by an
 * offset that the nearest parent VisualLayer reserves for that many renderers. bConfigured stops
 * the shift from being applied twice.
 */
using UnityEngine;

namespace SynoRo
{
    public class DynamicOrderInLayer : MonoBehaviour
    {
        private bool bConfigured = false;
        // Use this for initialization
        private void Awake()
        {
            visualLayer = GetComponentInParent<VisualLayer>();
        }

        private void Start()
        {
            if ( bConfigured )
            {
                return;
            }
            var children = GetComponentsInChildren( typeof( Renderer ) , true );
            // Example: renderers at orders 0 and 1 with a returned start of 40 end at 40 and 41.
            var offset = visualLayer.GetOrderInLayerStart( children.Length );
            foreach ( Renderer child in children )
            {
                child.sortingOrder += offset;
            }
            bConfigured = true;
        }

        private VisualLayer visualLayer;
    }
}
