/*
 * A component holding a serialized array of Unity object references.
 */
using UnityEngine;

public class BundleAssetReferencer : MonoBehaviour {

    public Object[] m_references;
}
