/*
 * Abstract MonoBehaviour base whose Evaluate reports whether a condition holds right now.
 */
using UnityEngine;

namespace SynoRo
{
	[System.Serializable]
	public abstract class BaseCondition : MonoBehaviour
	{
		public abstract bool Evaluate();
	}
}
