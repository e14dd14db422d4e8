/*
 * Turns integer drop weights into a cumulative probability table. DropItem draws a random number
 * against that table to choose an item prefab, sets its sprite and starts its drop motion, or
 * spawns nothing when the last slot is picked.
 */
using UnityEngine;

namespace SynoRo
{
	public class ItemsFactory : MonoBehaviour
	{
		[SerializeField]
		private Sprite[] m_SpriteItems;

		private float[] m_droppableItemSettings;

		public void DropItem(Vector3 position, Transform parent)
		{
			float random = Random.Range(0f, 1f);
			// Default: Droppable
			int indexItem = m_droppableItemSettings.Length - 1;
			// Picks the first slot whose cumulative threshold is at least the random value.
			for (int indexSetting = 0; indexSetting < m_droppableItemSettings.Length; ++indexSetting)
			{
				if (random <= m_droppableItemSettings[indexSetting])
				{
					indexItem = indexSetting;
					break;
				}
			}
			
			// The last slot means no drop, so its weight sets the chance that nothing spawns.
			if (indexItem != m_droppableItemSettings.Length - 1)
			{
				Object originalItem = SynoRoRoot.AppSettings.GetItemByIndex(indexItem);

				GameObject goItem = (GameObject)Object.Instantiate(originalItem, position, Quaternion.identity);
				goItem.transform.parent = parent;
				// Sprites are matched to items by the same index, so m_SpriteItems must be at
				// least as long as the item slots.
				goItem.GetComponentInChildren<SpriteRenderer>().sprite = m_SpriteItems[indexItem];
				ItemController ic = goItem.GetComponent<ItemController>();
				ic.ConfigAsDroppableItem();
			}
		}

		public void SetSettings(DroppableItemsSettings settings)
		{
			// Null or empty settings leave the previous table in place; DropItem needs a table
			// from an earlier call.
			if (settings != null && settings.itemsSettings.Length > 0)
			{
				int acumWeight = 0;
				for(int i = 0; i < settings.itemsSettings.Length; ++i)
				{
					acumWeight += settings.itemsSettings[i];
				}
				
				m_droppableItemSettings = new float[settings.itemsSettings.Length];
				int acumItemWeight = 0;
				for(int i = 0; i < settings.itemsSettings.Length; ++i)
				{
					acumItemWeight += settings.itemsSettings[i];
					
					// Example: weights 1, 1, 2 give thresholds 0.25, 0.5 and 1.0, so values above
					// 0.5 land in the last, no-drop slot.
					m_droppableItemSettings[i] = acumItemWeight / (acumWeight * 1f);
				}
			}
		}
	}
}
