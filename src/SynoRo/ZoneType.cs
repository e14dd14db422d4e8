/*
 * Serializable zone categories, Drive, Boss and Enemies, numbered zero to two.
 */
using System;

namespace SynoRo
{
	[Serializable]
	public enum ZoneType
	{
		Drive,
		Boss,
		Enemies
	}
}
