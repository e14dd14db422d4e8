// Host API of the engine stand-in: what the device's touch screen, keys and sensors feed to Input (not engine API).
namespace UnityEngine
{
	public static partial class Player
	{
		// The touches of the frames to come, as the screen reports them (the host sets each phase).
		public static void SetTouches(params Touch[] touches)
		{
			Input.s_touches = touches;
		}

		public static void SetTouchSupported(bool supported)
		{
			Input.s_touchSupported = supported;
		}

		public static void SetMousePosition(Vector3 position)
		{
			Input.s_mousePosition = position;
		}

		// A press or a release shows in GetMouseButtonDown/Up during the next frame only.
		public static void SetMouseButton(int button, bool down)
		{
			if (down ? Input.s_mouseHeld.Add(button) : Input.s_mouseHeld.Remove(button))
			{
				(down ? Input.s_mouseDownFrame : Input.s_mouseUpFrame)[button] = Input.NextFrame;
			}
		}

		// KeyCode.Escape is the device's back key.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				Input.s_keysHeld.Add(key);
			}
			else if (Input.s_keysHeld.Remove(key))
			{
				Input.s_keyUpFrame[key] = Input.NextFrame;
			}
		}

		public static void SetButton(string buttonName, bool down)
		{
			if (down)
			{
				Input.s_buttons.Add(buttonName);
			}
			else
			{
				Input.s_buttons.Remove(buttonName);
			}
		}

		// Turning the device; the screen follows when Screen.orientation is AutoRotation and allows it.
		public static void SetDeviceOrientation(DeviceOrientation orientation)
		{
			Input.s_deviceOrientation = orientation;
			Screen.DeviceTurned(orientation);
		}
	}
}
