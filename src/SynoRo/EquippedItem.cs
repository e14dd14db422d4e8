/*
 * Shows the name and icon of an equipped vehicle, weapon or outfit. Each Init looks the ID up in
 * its own DB table and gets the icon from DB.GetAssetSprite; a null or empty ID leaves the text
 * and icon as they were.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

namespace SynoRo
{
	public class EquippedItem : MonoBehaviour 
	{
		public Image icnItem;
		public Text txtItem;

		void Start()
		{
		}

		[System.Diagnostics.Conditional ("TEST_BUILD")]
		void CheckVars()
		{
		}
		
		public void InitVehicle(string ID)
		{
			if(!string.IsNullOrEmpty(ID))
			{
				DB.Item item = DB.GetItemFromVehicles(ID);

				txtItem.text = item.name;
				icnItem.sprite = DB.GetAssetSprite(ID);
			}
		}

		public void InitWeapon(string ID)
		{
			if(!string.IsNullOrEmpty(ID))
			{
				DB.Item item = DB.GetItemFromWeapons(ID);

				txtItem.text = item.name;
				icnItem.sprite = DB.GetAssetSprite(ID);
			}
		}

		public void InitOutfit(string ID)
		{
			if(!string.IsNullOrEmpty(ID))
			{
				DB.Item item = DB.GetItemFromOutfits(ID);

				txtItem.text = item.name;
				icnItem.sprite = DB.GetAssetSprite(ID);
			}
		}
	}
}
