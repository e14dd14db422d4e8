/*
 * Serializable category enum with Trick, Fun and Jump numbered from zero, and None set to -1.
 */
using System;

namespace SynoRo {
	[Serializable]
	public enum Type {
		Trick,
		Fun,
		Jump,

		None = -1,
	}
}
