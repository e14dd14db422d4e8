/*
 * Pages the current category's items across a fixed set of slot buttons. OnEnable picks the DB
 * index and saved choice from UIActions.UserSelection, fires the matching equip event and opens on
 * the page holding the saved item. NextPage and PrevPage move one page and refill. Pages are
 * 1-based with buttons.Count items each, and slots past the end get an empty ID and hide
 * themselves. The screen also tracks the one selected slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FENVEVEX;

namespace SynoRo
{
	public class PlayerSelectionScreen : MonoBehaviour
	{
		public List<GameObject> buttons;

		public GameObject prevButton;
		public GameObject nextButton;

		private List<DB.Item> itemsDB;

		private PlayerSelectionItem itemSelected;

		private int currentPage;

		void OnEnable()
		{
			String userSelection = UIActions.UserSelection;
			String selectedItem = string.Empty;
			if(userSelection.Equals("vehicles"))
			{
				itemsDB 	  = DB.VehiclesIndex;
                selectedItem  = PersistentData.VehicleSelected;
                currentPage = GetPage(selectedItem);
                UIEvents.InventoryEvents.EquipVehicle.Invoke(selectedItem);
            }
			else if(userSelection.Equals("weapons"))
			{
				itemsDB 	  = DB.WeaponsIndex;
                selectedItem  = PersistentData.WeaponSelected;
                currentPage = GetPage(selectedItem);
                UIEvents.InventoryEvents.EquipWeapon.Invoke(selectedItem);
            }
			else if(userSelection.Equals("outfits"))
            {
				itemsDB 	  = DB.OutfitsIndex;
                selectedItem  = PersistentData.OutfitSelected;
                currentPage = GetPage(selectedItem);
                UIEvents.InventoryEvents.EquipOutfit.Invoke(selectedItem);
                }
				
			// Runs even when the category matched none of the three; itemsDB then keeps its
			// previous value.
			UpdatePage();
		}
		
		public void CurrentItemSelected(PlayerSelectionItem newItemSelected)
		{
			// SelectItem(false) does not call back here, so deselecting the old slot cannot
			// recurse.
			if(itemSelected)
			{
				itemSelected.SelectItem(false);
			}

			itemSelected = newItemSelected;
		}

		public void NextPage()
		{
			currentPage++;
			UpdatePage();
		}
		
		public void PrevPage()
		{
			currentPage--;
			UpdatePage();
		}

		/// <summary>
		/// page becomes the item's 1-based position, or Count + 1 if it is not found, and the
		/// result is that position divided by buttons.Count, rounded up. With 8 buttons, position 8
		/// gives 8/8 = 1 with remainder 0, so page 1; position 9 gives 1 with remainder 1, so page
		/// 2; position 3 gives 0, so page 1.
		/// </summary>
		int GetPage(string itemSelected)
		{
			int page = 1;

			foreach(DB.Item item in itemsDB)
			{
				if(item.ID == itemSelected)
				{
					break;
				}

				page++;
			}

			int i = page / buttons.Count;

			i = (i > 0) && ((page % buttons.Count) == 0) ? i : i + 1;
       
			return i;
		}
		
		void UpdatePage()
		{
			UpdatePageItems();

			UpdatePageButtons();
		}
	
		void UpdatePageItems()
		{
			// Index of the page's first item: with 8 buttons, page 2 starts at 8.
			int currentPos = buttons.Count * (currentPage - 1);

			foreach(GameObject go in buttons)
			{
                PlayerSelectionItem pItem = go.GetComponent<PlayerSelectionItem>();
                
				// Slots past the end of the list get an empty ID, which makes Init hide them.
				string itemID = currentPos < itemsDB.Count ? itemsDB[currentPos].ID  : string.Empty;

				pItem.Init(itemID);

			    currentPos++;
			}
		}
		
		void UpdatePageButtons()
		{
			if (currentPage > 1)
			{
				prevButton.SetActive(true);				
			}
			else
			{
				prevButton.SetActive(false);
			}
	
			if(currentPage < NumberOfPages)
			{
				nextButton.SetActive(true);
			}
			else
			{
				nextButton.SetActive(false);
			}
		}
	

		int NumberOfPages
		{
			get
			{
				// Rounds up: 17 items over 8 buttons gives 24/8 = 3 pages, and 16 gives 23/8 = 2.
				return (itemsDB.Count + buttons.Count - 1) / buttons.Count;
			}
		}
	}
}
