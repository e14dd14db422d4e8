/*
 * A settings-list row for one discovery game. On Start, and again whenever ChangeGame swaps the
 * ID, it looks the game up in DiscoveryScreen.DB, pushes its title and channel name through the
 * string events and loads its thumbnail into gameThumb.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SynoRo
{
	public class DiscoverySettingsButton : MonoBehaviour 
	{	
		public string gameID;
		public Image gameThumb;
		public FENVEVEX.StringEvent gameTitle 	= new FENVEVEX.StringEvent();
		public FENVEVEX.StringEvent influencerName = new FENVEVEX.StringEvent();

		void Start()
		{
			FireEvents();
		}

		public void ChangeGame(string Id)
		{
			gameID = Id;
			FireEvents();
		}

		void FireEvents()
		{	
			DiscoveryItem dItem = DiscoveryScreen.DB.GetItemById(gameID);
			gameTitle.Invoke(dItem.Title);
			influencerName.Invoke(dItem.ChannelName);
			DiscoveryScreen.DB.LoadThumbImage(gameID, gameThumb);
		}

		/// <summary>
		/// Wipes this game's stored clips and download state, then fires the discovery Refresh
		/// event so listeners can rebuild.
		/// </summary>
		public void Select()
		{
			PlayClipsManager.ClearGameMedias(gameID);
            PersistentData.ClearGameDownloadState(gameID);
			UIEvents.DiscoveryEvents.Refresh.Invoke();
		}
	}
}
