/*
 * Adds a start value to the sortingOrder of each child SpriteRenderer, taken from a rolling range
 * shared by all instances using the same section, so separately spawned objects get distinct
 * consecutive orders.
 */
using UnityEngine;

namespace SynoRo
{
	public class AutoOrderInLayer : MonoBehaviour
	{
		[SerializeField]
		private AutoOrderSection section;

		private bool bConfigured;

		private struct SectionConfig
		{
			public int begin;
			public int end;
			public int current;
			
			public SectionConfig(int first, int last)
			{
				begin = first;
				end = last;
				current = first;
			}
		}
		/// <summary>
		/// Static, so counters persist across instances; indexed by AutoOrderSection:
		/// EnemyBulletFar -10000..0, EnemyBulletNear 20000..30000, PlayerBullet 3000..10000.
		/// </summary>
		private static SectionConfig[] sections = new []	
		{
			new SectionConfig(-10000, 0),
			new SectionConfig(20000, 30000),
			new SectionConfig(3000, 10000)
		};

		private enum AutoOrderSection
		{
			EnemyBulletFar,
			EnemyBulletNear,
			PlayerBullet
		}
		
		private void Awake()
		{
			if (bConfigured) {
				return;
			}
			
			SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
			int startOrder = GetOrderInLayerStart(sprites.Length);
			
			foreach (var sprite in sprites) {
				sprite.sortingOrder += startOrder;
			}

			bConfigured = true;
		}

		private int GetOrderInLayerStart(int spriteCount)
		{
			int sectionIndex = (int) section;
			// Wraps when the block would pass end, e.g. PlayerBullet at 9998 with 5 sprites
			// restarts at 3000 and leaves current at 3005.
			if (sections[sectionIndex].current + spriteCount > sections[sectionIndex].end)
			{
				sections[sectionIndex].current = sections[sectionIndex].begin;
			}
			
			int startOrder = sections[sectionIndex].current;
			
			sections[sectionIndex].current += spriteCount;

			return startOrder;
		}
	}
	
}
