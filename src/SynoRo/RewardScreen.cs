/*
 * Keeps reward slots mutually exclusive per category. Selecting one deselects every other slot
 * that shares its Selection, and disabling the screen deselects all slots.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SynoRo
{
	public class RewardScreen : MonoBehaviour 
	{
		public List<RewardItem> items;

		public void OnDisable()
		{
			foreach(RewardItem item in items)
			{
				item.SelectItem(false);
			}
		}

		public void CurrentItemSelected(RewardItem selected)
		{
			foreach(RewardItem item in items)
			{
				if((item.Selection == selected.Selection) && !item.Equals(selected))
				{
					item.SelectItem(false);
				}
			}
		}
	}
}
