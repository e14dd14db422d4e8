/*
 * One slot in the player selection grid. Init fills it for an item ID from the table chosen by
 * UIActions.UserSelection, hides the slot for an empty ID, marks it selected if it matches the
 * saved choice, and shows the lock overlay from DB.IsUnlocked. Clicking an unlocked slot stores
 * the choice through SynoRoRoot and reports to the parent PlayerSelectionScreen, which deselects
 * the slot selected before.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FENVEVEX;

namespace SynoRo
{
	public class PlayerSelectionItem : MonoBehaviour, IPointerClickHandler
	{
		private string id;

		public GameObject itemSelected;
		public GameObject itemUnlocked;
		public GameObject itemLocked;
		public Image  icnItem;
		public Text itemName;

		/// <summary>
		/// Cached by Init; Click ignores taps on a slot whose item was locked at that time.
		/// </summary>
		private bool isUnlocked;

		/// <summary>
		/// These strings are matched against UIActions.UserSelection with case-sensitive Equals.
		/// </summary>
		private String VEHICLES = "vehicles";
		private String WEAPONS 	= "weapons";
		private String OUTFITS 	= "outfits";
		
		void Start()
		{
		}

		[System.Diagnostics.Conditional ("TEST_BUILD")]
		void CheckVars()
		{
		}
		
		public void Init(string ID)
		{
			id = ID;
			if(string.IsNullOrEmpty(ID))
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);

				String selection = UIActions.UserSelection;
				DB.Item item = null;
				if(selection.Equals(VEHICLES))
				{
					item = DB.GetItemFromVehicles(ID);
				}
				else if(selection.Equals(WEAPONS))
				{
					item = DB.GetItemFromWeapons(ID);
				}
				else if(selection.Equals(OUTFITS))
				{
					item = DB.GetItemFromOutfits(ID);
				}
				else
				{
					Log.Error("Bad user selection: " + UIActions.UserSelection);
				}

				itemName.text = item.name;

				// Selection goes through SelectItem, so the parent screen also learns which slot
				// holds the saved choice when the page is filled.
				if(ID.Equals(GetSelectedItemBySelection()))
					SelectItem(true);
				else
					SelectItem(false);

				icnItem.sprite = DB.GetAssetSprite(ID);

				isUnlocked = DB.IsUnlocked(ID);
				if(isUnlocked)
				{
					itemLocked.SetActive(false);
				}
				else
				{
					itemLocked.SetActive(true);
				}
				
				itemUnlocked.SetActive(true);
			}
		}
		
		private void Click()
		{
			if(isUnlocked)
			{
				String selection = UIActions.UserSelection;
				if(selection.Equals(VEHICLES))
				{
					SynoRoRoot.SelectVehicle(id);
				}
				else if(selection.Equals(WEAPONS))
				{
					SynoRoRoot.SelectWeapon(id);
				}
				else if(selection.Equals(OUTFITS))
				{
					SynoRoRoot.SelectDriverOutfit(id);
				}
				
				SelectItem(true);
			}
		}

		public void SelectItem(bool active)
		{
			// Registering with the parent first lets it turn off the previously selected slot;
			// this needs a PlayerSelectionScreen somewhere above this object.
			if(active)
			{
				GetComponentInParent<PlayerSelectionScreen>().CurrentItemSelected(this);
			}

			itemSelected.SetActive(active);
		}

		/// <summary>
		/// Returns the saved ID for the current category, or an empty string for an unknown
		/// category; Init only calls this for a non-empty ID, so an empty result selects no slot.
		/// </summary>
		private string GetSelectedItemBySelection()
		{
			string selectedId = string.Empty;
			String bSelection = UIActions.UserSelection;
			if(bSelection.Equals(VEHICLES))
			{
				selectedId = PersistentData.VehicleSelected;
			}
			else if(bSelection.Equals(WEAPONS))
			{
				selectedId = PersistentData.WeaponSelected;
			}
			else if(bSelection.Equals(OUTFITS))
			{
				selectedId = PersistentData.OutfitSelected;
			}

			return selectedId;
		}

		public void OnPointerClick(PointerEventData ped)
		{
			Click();
		}
	}
}
