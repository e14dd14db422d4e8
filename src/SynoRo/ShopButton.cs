using UnityEngine;
using FENVEVEX;

namespace SynoRo
{
	/// <summary>
	/// Shop entry on the map, unlocked when its world is reached and allowed for the player's plan.
	/// </summary>
	public class ShopButton : MonoBehaviour 
	{
		/// <summary>
		/// The World where this Shop is
		/// </summary>
		[Tooltip("The World where this Shop is")]
		public int world;
		
		void Start()
		{
			string bState = "Locked";
			ButtonStates bStates = GetComponent<ButtonStates>();
			
			int currentLevel = PersistentData.CurrentLevel;
			int currentWorld = SynoRoRoot.GetWorldByLevel(currentLevel);

            bool isFree = PersistentData.IsPremium || !(world > SynoRoRoot.LAST_FREEMIUM_WORLD);
            
			if(world <= currentWorld && isFree)
			{
				bState = "Unlocked";
			}
			
			bStates.State = bState;

			//if this is the current world, open the shop
            if (world == currentWorld && isFree && !ShopScreen.GiftGivenInThisWorld(world) && DB.DBReady)
			{
				OpenShop();
			}
		}
		
		public void OpenShop()
		{
			ShopScreen.OpenShop(world);
		}
	}
}
