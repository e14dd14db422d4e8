/*
 * Copies sprites from a static six-entry table into pairs of left and right Images by index when
 * the object wakes, so the table must be filled before Awake runs; destroying the object clears
 * every entry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SynoRo
{
	public class BackgroundsConfig : MonoBehaviour
	{
		public struct BackgroundSprites
		{
			public Sprite leftSprite;
			public Sprite rightSprite;
		}

		[System.Serializable]
		public struct Background
		{
			public Image leftImage;
			public Image rightImage;
		}

		public static BackgroundSprites[] backgroundsSprites = new BackgroundSprites[6];

		public Background[] backgrounds;

		void Awake()
		{
			// Background i reads table entry i, so more than six backgrounds throws.
			for( int i = 0; i < backgrounds.Length; i++ )
			{
				backgrounds[ i ].leftImage.sprite = backgroundsSprites[i].leftSprite;
				backgrounds[ i ].rightImage.sprite = backgroundsSprites[i].rightSprite;
			}
		}

		void OnDestroy()
		{
			for( int i = 0; i < backgroundsSprites.Length; i++ )
			{
				backgroundsSprites[ i ].leftSprite = null;
				backgroundsSprites[ i ].rightSprite = null;
			}
		}
	}
}
