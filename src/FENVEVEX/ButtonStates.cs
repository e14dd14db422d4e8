using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace FENVEVEX {
	/// <summary>
	/// Each state name doubles as the name of the HYUIMacro macro that a click invokes while that
	/// state is current.
	/// </summary>
	[RequireComponent(typeof(HYUIMacro))]
	[RequireComponent(typeof(Image))]
	[RequireComponent(typeof(Button))]
	public class ButtonStates : MonoBehaviour {
		private StateElement currentState;
		private Button myButton;
		private HYUIMacro myMacros;
		private Image myImage;
		
		[Tooltip("Starting state for this button. If not set the first of the list will be chosen.")]
		public string initialState;
		
		public List<StateElement> States = new List<StateElement>();
		
		[System.Serializable]
		public class StateElement {
			public string name;
			public Sprite NormalSprite; 
			public Sprite HighlightedSprite; 
			public Sprite PressedSprite;
			public Sprite DisabledSprite;
		}
		
		/// <summary>
		/// A null image marks the component as uninitialised, because the State setter may run
		/// before Awake and then initialises lazily.
		/// </summary>
		void Awake() {
			if (myImage == null) {
				Init();
			}
		}
		
		void Init() {
			// We store a reference to the Button and the macro
			myButton = GetComponent<Button>();
			myMacros = GetComponent<HYUIMacro>();
			// The image must be assigned before State is set below, or the setter would call Init
			// again.
			myImage = GetComponent<Image>();
			// Register the button click event
			myButton.onClick.AddListener(OnClick);
			// With no initialState, States needs at least one entry.
			if (string.IsNullOrEmpty(initialState)) {
				State = States[0].name;
			} else {
				State = initialState;
			}
		}
		
		void OnClick() {
			// We invoke the macro corresponding to the current state
			// Every state has a macro associated with it. 
			myMacros.InvokeMacro(currentState.name);
		}
		
		public string State {
			get { return currentState.name; }
			set {
				if (myImage == null) {
					Init();
				}
				// We find the element with the given name
				StateElement newState = null;
				// There is no break, so when names repeat the last matching entry wins.
				foreach (StateElement s in States) {
					if (s.name == value) {
						newState = s;
					}
				}
				
				// An unknown name leaves the current state and sprites unchanged.
				if (newState != null) {
					currentState = newState;
					
					// We set the normal sprite of the image
					myImage.sprite = currentState.NormalSprite;
					
					// We change the sprites for different states of the button
					SpriteState spriteState = new SpriteState();
					spriteState.disabledSprite = currentState.DisabledSprite;
					spriteState.highlightedSprite = currentState.HighlightedSprite;
					spriteState.pressedSprite = currentState.PressedSprite;

					// We replace the button states
					myButton.image = myImage;
					myButton.spriteState = spriteState;
				}
			}
		}
	}
}
