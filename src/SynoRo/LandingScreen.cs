/*
 * Detail screen for one discovery game. Configure stores the ID and publishes its description,
 * channel name and title as string events. StartGame and PurchaseGame then act on that stored ID,
 * so Configure must come first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace SynoRo
{
	public class LandingScreen : MonoBehaviour 
	{
		public Image[] pictures;
		public Image gameThumb;
		
		public FENVEVEX.StringEvent gameDescription 	= new FENVEVEX.StringEvent();
		public FENVEVEX.StringEvent gameName 			= new FENVEVEX.StringEvent();
		public FENVEVEX.StringEvent gameTitle 		= new FENVEVEX.StringEvent();
		
		
		private string gameID;

		public void Configure(string ID)
		{
			gameID = ID;
			
			DiscoveryItem dItem = DiscoveryScreen.DB.GetItemById(gameID);
			gameDescription.Invoke(dItem.Description);
			gameName.Invoke(dItem.ChannelName);
			gameTitle.Invoke(dItem.Title);
		}
		
		public void StartGame()
		{
			// Starting a game marks it unlocked first if it was not already.
			if(!PersistentData.IsGameUnlocked(gameID))
			{
				PersistentData.UnlockGame(gameID);
			}
			
			SynoRoRoot.StartGame(gameID);
		}
		
		public void PurchaseGame()
		{
			StartCoroutine(BuyAndStartGame());
		}
		
		/// <summary>
		/// Waits for the premium purchase coroutine to finish, then starts the game only if premium
		/// status is now set; otherwise nothing further happens.
		/// </summary>
		IEnumerator BuyAndStartGame()
		{
			yield return StartCoroutine(PurchasesManager.BuyPremium(gameID));
			
			if(PersistentData.IsPremium)
			{
				SynoRoRoot.StartGame(gameID);
			}
		}
	}
}
