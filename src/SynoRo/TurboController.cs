/*
 * An item of type Turbo whose collection triggers no extra behaviour here.
 */
using UnityEngine;

namespace SynoRo
{
	public class TurboController : ItemController
	{
		public override ItemType ItemType
		{
			get
			{
				return SynoRo.ItemType.Turbo;
			}
		}

		public override void OnItemCollected()
		{
			// Just disappear.
		}
	}


}
