/*
 * Builds one DiscoverySettingsButton under this transform for each game in InfluencersDB.Games
 * that PersistentData reports as downloaded. Refresh rebuilds the whole list the same way, and
 * NoInstalledGames fires when no game qualifies.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace SynoRo
{
	public class DiscoverySettingsList : MonoBehaviour 
	{
            public GameObject buttonPrefab;
            public UnityEvent NoInstalledGames 	= new UnityEvent();
		private List<DiscoverySettingsButton> buttons = new List<DiscoverySettingsButton>();
			

		void Start()
		{
			CreateChildren();
		}
		
		public void Refresh()
		{
			CreateChildren();
		}
		
		void CreateChildren()
		{
			// Old rows are destroyed before the list is cleared, so a rebuild does not stack new
			// buttons on top of stale ones.
			foreach(DiscoverySettingsButton button in buttons)
			{
				Destroy(button.gameObject);
			}
		
			string[] gameIds 	= InfluencersDB.Games;
			
			int count = 0;
			
			buttons.Clear();

			foreach(string gameId in gameIds)
			{
				if(PersistentData.IsGameDownloaded(gameId))
				{
					GameObject go 		= Instantiate(buttonPrefab);
					DiscoverySettingsButton comp = go.GetComponent<DiscoverySettingsButton>();
					buttons.Add(comp);
					
					// Set before the row's Start runs, so its first FireEvents already looks up
					// this game.
					comp.gameID = gameId;
					
					// With worldPositionStays true the local scale is recalculated on reparenting,
					// so it is reset to one right after.
					go.transform.SetParent(transform, true);
					go.transform.localScale = Vector3.one;
				
					
					count++;
				}
			}

			if(count == 0)
				NoInstalledGames.Invoke();

		
		}
	}
}
