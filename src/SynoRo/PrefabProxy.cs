using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// The PrefabProxy is a robust way to "borrow" scene objects from multiple scenes at the same time. 
	/// Where we to simply drag a prefab from the Resources folder into the scene, the proper scene would 
	/// close file not found on Build, plus it would break the mechanism for streaming scenes from the 
	/// web since you can't compile a fresh version of the scene in that case. The PrefabProxy avoids those 
	/// gotchas, and it even takes care of the instantiation of the specified prefab.
	/// </summary>
	[ExecuteInEditMode]
	public class PrefabProxy : MonoBehaviour 
	{
		/// <summary>
		/// The prefab to instantiate.
		/// </summary>
		[SerializeField, Tooltip("The prefab to instantiate.")] 
		private GameObject m_prefab;

		/// <summary>
		/// The instance of the prefab.
		/// </summary>
		[HideInInspector]
		public GameObject m_prefabInstance;

		/// <summary>
		/// Gets the managed prefab asset.
		/// </summary>
		public GameObject Prefab { get { return m_prefab; }}

		/// <summary>
		/// Awake also runs in edit mode through ExecuteInEditMode, so the instance is rebuilt
		/// whenever the scene opens in the editor.
		/// </summary>
		public void Awake() 
		{
			InstantiatePrefab();
		}

		/// <summary>
		/// Assigns the new prefab to be used by this PrefabProxy and calls InstantiatePrefab.
		/// </summary>
		/// <param name="newPrefab">New prefab.</param>
		public void ChangePrefab(GameObject newPrefab) 
		{
			m_prefab = newPrefab;
			InstantiatePrefab();
		}

		/// <summary>
		/// A way for the PrefabProxy to destroy itself while leaving its "child" prefab instance.
		/// </summary>
		public void SelfDestroyButLeavePrefabInstance() 
		{
			// Only this component is removed. The instance stays as a child of the GameObject.
			Destroy(this);
		}

		// Destroys the current instance and instantiates the new one. This is useful at Awake(), and also when the user changes the prefab in the editor inspector panel.
		private void InstantiatePrefab() 
		{
			// Destroy the existing "instance" of the prefab if we had one. This is helpful when the user changes the 
			// reference in the editor's proxy scene.
			if (m_prefabInstance != null) 
			{
				// DestroyImmediate when in the editor, otherwise just plain Destroy.
				if (Application.isEditor) 
				{
					// Destroy is deferred, and it cannot be used in edit mode where there is no
					// frame loop.
					DestroyImmediate(m_prefabInstance);
				} 
				else 
				{
					Destroy(m_prefabInstance);
				}

				// The field is cleared at once so a deferred Destroy cannot leave a stale
				// reference that is reused.
				m_prefabInstance = null;
			}
			
			// Instantiate the prefab at the origin, then attach it to this PrefabProxy.
			if (m_prefab != null) 
			{
				m_prefabInstance = GameObject.Instantiate(m_prefab, Vector3.zero, Quaternion.identity) as GameObject;
				if (m_prefabInstance != null) 
				{
					// Reassign to this transform (parent), and keep local rotation / scale values of the prefab.
					m_prefabInstance.transform.SetParent(gameObject.transform, false);
					// These flags keep the instance out of saved scenes and builds, so only the
					// proxy reference is stored and the instance is rebuilt on load.
					m_prefabInstance.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
				}
			} 
		}
	}
}
