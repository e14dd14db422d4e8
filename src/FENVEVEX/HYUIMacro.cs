using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace FENVEVEX
{
	/// <summary>
	/// Named UnityEvents set in the inspector. InvokeMacro runs the events of every entry with
	/// that name; a name with no entry does nothing.
	/// </summary>
	public class HYUIMacro : MonoBehaviour
	{
		public List<Macro> Macros = new List<Macro>();

		[System.Serializable]
		public class Macro
		{
			public string name;
			public UnityEvent actions = new UnityEvent();
		}

		public void InvokeMacro(string macroName)
		{
			foreach (Macro macro in Macros)
			{
				if (macro.name == macroName)
				{
					macro.actions.Invoke();
				}
			}
		}
	}
}
