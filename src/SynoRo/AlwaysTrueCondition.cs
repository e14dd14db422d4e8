/*
 * A condition whose Evaluate result is true on every call.
 */
using UnityEngine;
using System;

namespace SynoRo
{
	[Serializable]
	public class AlwaysTrueCondition : BaseCondition
	{
		public override bool Evaluate()
		{
			return true;
		}
	}    
}
