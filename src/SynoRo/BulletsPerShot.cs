/*
 * Shot pattern selector that chooses between firing one bullet and firing three.
 */
namespace SynoRo
{
	public enum BulletsPerShot
	{
		OneBullet,
		ThreeBullets
	};
}
