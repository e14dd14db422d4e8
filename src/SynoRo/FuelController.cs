/*
 * An item controller that reports its type as Fuel and does nothing extra when collected.
 */
namespace SynoRo
{
	public class FuelController : ItemController
	{
		public override ItemType ItemType 
		{ 
			get
			{
				return ItemType.Fuel;
			}
		}

		public override void OnItemCollected ()
		{
		}
	}
}
