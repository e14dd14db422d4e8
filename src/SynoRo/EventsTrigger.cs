/*
 * At Start, instantiates the level settings' joke prefab, screen prefab, or both, depending on two
 * flags; each is parented to this object at its local origin.
 */
using UnityEngine;

namespace SynoRo
{
	public class EventsTrigger : MonoBehaviour
	{
		public bool m_spawnJoke;
		public bool m_spawnScreen;

		void Start ()
		{
			GameObject eventObj = null ;
			if( m_spawnJoke )
			{
				eventObj = Instantiate( SynoRoRoot.LevelSettings.settings.m_jokePrefab , Vector3.zero , Quaternion.identity ) ;
				eventObj.transform.SetParent( transform , false );
			}
			
			if( m_spawnScreen )
			{
				eventObj = Instantiate( SynoRoRoot.LevelSettings.settings.m_screenPrefab , Vector3.zero , Quaternion.identity ) ;
				eventObj.transform.SetParent( transform , false );
			}


		}
	}
}
