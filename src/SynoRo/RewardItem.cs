/*
 * A reward slot showing one item. Init looks up its name and icon in the table for
 * UIActions.UserSelection, remembers that category, and shows the selected marker if the item is
 * the saved choice. Clicking stores the item as the current vehicle, weapon or outfit through
 * SynoRoRoot and asks the parent RewardScreen to deselect other slots of the same category.
 * Disabling the slot hides the marker.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FENVEVEX;

namespace SynoRo
{
	public class RewardItem : MonoBehaviour, IPointerClickHandler
	{
		public static string VEHICLES = "vehicles";
		public static string WEAPONS 	= "weapons";
		public static string OUTFITS 	= "outfits";

		private string id;
		/// <summary>
		/// Category captured in Init; Click and RewardScreen compare against this copy, not the
		/// live UserSelection.
		/// </summary>
		private string selection;

		public GameObject itemSelected;
		public Image  icnItem;
		public Text itemName;
       
		
		void Start()
		{
		}

		void OnDisable()
		{
			itemSelected.SetActive(false);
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
				selection = UIActions.UserSelection;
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
				
				itemName.text = item.name;
				
				// A matching item sets the marker directly rather than through SelectItem, so
				// filling the slot does not make the parent deselect the others.
				if(ID.Equals(GetSelectedItemBySelection()))
				{
					this.itemSelected.SetActive(true);
				}
				else
				{
					this.SelectItem(false);
				}
				
				icnItem.sprite = DB.GetAssetSprite(ID);
			}
		}
		
		/// <summary>
		/// Unlike the selection grid, there is no lock check here: any shown reward can be picked.
		/// </summary>
		private void Click()
		{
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

		public void SelectItem(bool active)
		{
			if(active)
			{
				GetComponentInParent<RewardScreen>().CurrentItemSelected(this);
			}
			
			itemSelected.SetActive(active);
		}
		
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

		public string Selection
		{
			get
			{
				return selection;
			}
		}
	}
}
