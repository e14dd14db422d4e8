/*
 * Mirrors the UserInput config entry named by key in an InputField: the text is reloaded on every
 * enable, and finished edits are written back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FENVEVEX {	
	[RequireComponent(typeof(InputField))]
	public class HYInputField : MonoBehaviour {
		public string key;
		
		void Start() {
			InputField inputField = GetComponent<InputField>();
			inputField.onEndEdit.AddListener(SetConfigVariable);
		}
		
		void OnEnable () {
			InputField inputField = GetComponent<InputField>();
			inputField.text = Config.GetString("UserInput", key);
		}
		
		void SetConfigVariable(string s) {
			Config.SetDefaultValue("UserInput", key, s);
		}
	}
}
