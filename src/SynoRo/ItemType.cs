/*
 * Three item kinds, coin, fuel and turbo, numbered zero to two.
 */
using UnityEngine;

namespace SynoRo
{
	public enum ItemType
	{
		Coin,
		Fuel,
		Turbo
	};
}
