/*
 * Each frame, reads the on-screen virtual buttons from touches or the mouse and adds the
 * input-manager buttons. It writes the combined state to VehiclePhysics and raises InputEvents
 * when a virtual button is pressed or released. While input is disabled, it writes all-false input
 * instead.
 */
using UnityEngine;
using SynoRo.Gui;
using static SynoRo.UIEvents;

namespace SynoRo
{
    public struct VehiclePhysicsInput
    {
        public bool accelerating;
        public bool braking;
        public bool turbo;
        public bool resetVehicle;


        //
        // Properties
        //

        public bool AnyInputPressed
        {
            get { return 
                    accelerating || 
                    braking ||
                    turbo ||                     
                    resetVehicle; }
        }
    }

	public class VehicleInput : MonoBehaviour
	{		
		//
		// Fields
		//

		private bool m_accelerating = false;
		private bool m_braking = false;
		private bool m_turbo = false;

		//
		// Properties
		//

		public bool InputEnabled { get; set; }
        public VehiclePhysics VehiclePhysics { get; private set; }

		//
		// Methods
		//

		public void Awake()
		{
            VehiclePhysics = GetComponent<VehiclePhysics>();

			// Input starts enabled, and VehicleController turns it off when entering cinematic
			// mode or when the vehicle is wrecked.
			InputEnabled = true;
		}

		public void Update ()
		{
			// The previous states are kept so that only changes, not held buttons, raise events.
			bool lastAccelerating = m_accelerating;
			bool lastBraking = m_braking;
			bool lastTurbo = m_turbo;

			if (InputEnabled)
			{
				if (Input.touchSupported)
				{
					UpdateInputFromTouches();
				}
				else
				{
					UpdateInputFromMouse();
				}

                VehiclePhysicsInput physicsInput;
				// Input-manager buttons are ORed in here but not stored, so the change events only
				// reflect the on-screen buttons.
				physicsInput.accelerating = m_accelerating || Input.GetButton("Accelerate");
				physicsInput.braking = m_braking || Input.GetButton("Brake");
				physicsInput.turbo = m_turbo || Input.GetButton("Turbo");
				// Nothing in this component ever asks for a vehicle reset.
				physicsInput.resetVehicle = false;

                VehiclePhysics.Input = physicsInput;
			} 
			else 
			{
				VehiclePhysicsInput physicsInput;
				physicsInput.accelerating = false;
				physicsInput.braking = false;
				physicsInput.turbo = false;
				physicsInput.resetVehicle = false;

                VehiclePhysics.Input = physicsInput;

				// A mouse button let go meanwhile still lets go of its virtual button.
				if (!Input.touchSupported && Input.GetMouseButtonUp(0))
				{
					m_accelerating = m_braking = m_turbo = false;
				}
			}

			// Notify event system if the accelerating state changed
			if(!lastAccelerating && m_accelerating)
			{
				// Pressed
				InputEvents.AcceleratorChange.Invoke(1);
			}
			else if(lastAccelerating && !m_accelerating)
			{
				// Not pressed
				InputEvents.AcceleratorChange.Invoke(0);
			}

			// Notify event system if the braking state changed
			if(!lastBraking && m_braking)
			{
				// Pressed
				InputEvents.BrakeChange.Invoke(1);
			}
			else if(lastBraking && !m_braking)
			{
				// Not pressed
				InputEvents.BrakeChange.Invoke(0);
			}
			
			// Notify event system if the turbo state changed
			if(!lastTurbo && m_turbo)
			{
				// Pressed
				InputEvents.TurboChange.Invoke(1);
			}
			else if(lastTurbo && !m_turbo)
			{
				// Not pressed
				InputEvents.TurboChange.Invoke(0);
			}
		}

		/// <summary>
		/// A button is latched when the mouse is pressed and released when the mouse is let go.
		/// Dragging off the button while holding it therefore keeps it pressed.
		/// </summary>
		private void UpdateInputFromMouse()
		{
			// Call PickGameObject only when there is a click.
			// Otherwise we'd also detect mouse hovering
			if (Input.GetMouseButtonDown(0))
			{
				GameObject pickedGameObject = VirtualControls.PickGameObject(Input.mousePosition);

				m_accelerating = VirtualControls.IsAcceleratorButton(pickedGameObject);
				m_braking = VirtualControls.IsBrakeButton(pickedGameObject);
				m_turbo = VirtualControls.IsTurboButton(pickedGameObject);
			}
			
			if (Input.GetMouseButtonUp(0))
			{
				m_accelerating = false;
				m_braking = false;
				m_turbo = false;
			}
		}
		
		/// <summary>
		/// State is rebuilt from scratch every frame and ORed across all fingers, so two fingers
		/// can hold two buttons at once. Touches that have ended or been cancelled count for
		/// nothing.
		/// </summary>
		private void UpdateInputFromTouches()
		{
			m_accelerating = false;
			m_braking = false;
			m_turbo = false;

			for (int i = 0; i < Input.touchCount; ++i)
			{
				var theTouch = Input.GetTouch(i);
				
				if (theTouch.phase == TouchPhase.Began ||
				    theTouch.phase == TouchPhase.Moved ||
				    theTouch.phase == TouchPhase.Stationary)
				{
					GameObject pickedGameObject = VirtualControls.PickGameObject(theTouch.position);
					
					m_accelerating |= VirtualControls.IsAcceleratorButton(pickedGameObject);
					m_braking |= VirtualControls.IsBrakeButton(pickedGameObject);
					m_turbo |= VirtualControls.IsTurboButton(pickedGameObject);
				}
			}
		}
	}
}
