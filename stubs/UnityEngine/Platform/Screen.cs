// Stand-in for the Unity engine's Screen and ScreenOrientation, for a simulated phone screen (engine API used by src/; not the engine's code).
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		AutoRotation
	}

	public static class Screen
	{
		// The panel's size held upright; width and height swap while the screen is in landscape.
		internal static int s_portraitWidth;
		internal static int s_portraitHeight;
		static ScreenOrientation s_requested;
		static ScreenOrientation s_current;

		static Screen()
		{
			Player.OnReset += ResetState;
			ResetState();
		}

		static void ResetState()
		{
			s_portraitWidth = 720;
			s_portraitHeight = 1280;
			s_requested = ScreenOrientation.Portrait;
			s_current = ScreenOrientation.Portrait;
			autorotateToPortrait = true;
			autorotateToPortraitUpsideDown = true;
			autorotateToLandscapeLeft = true;
			autorotateToLandscapeRight = true;
		}

		static bool Landscape
		{
			get { return s_current == ScreenOrientation.LandscapeLeft || s_current == ScreenOrientation.LandscapeRight; }
		}

		public static int width
		{
			get { return Landscape ? s_portraitHeight : s_portraitWidth; }
		}

		public static int height
		{
			get { return Landscape ? s_portraitWidth : s_portraitHeight; }
		}

		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }

		// Reads the orientation the screen is in; under AutoRotation that is where the device last turned it.
		public static ScreenOrientation orientation
		{
			get { return s_current; }
			set
			{
				s_requested = value;
				if (value == ScreenOrientation.AutoRotation)
				{
					DeviceTurned(Input.deviceOrientation);
				}
				else
				{
					s_current = value;
				}
			}
		}

		internal static void DeviceTurned(DeviceOrientation device)
		{
			if (s_requested != ScreenOrientation.AutoRotation)
			{
				return;
			}
			if (device == DeviceOrientation.Portrait && autorotateToPortrait)
			{
				s_current = ScreenOrientation.Portrait;
			}
			else if (device == DeviceOrientation.PortraitUpsideDown && autorotateToPortraitUpsideDown)
			{
				s_current = ScreenOrientation.PortraitUpsideDown;
			}
			else if (device == DeviceOrientation.LandscapeLeft && autorotateToLandscapeLeft)
			{
				s_current = ScreenOrientation.LandscapeLeft;
			}
			else if (device == DeviceOrientation.LandscapeRight && autorotateToLandscapeRight)
			{
				s_current = ScreenOrientation.LandscapeRight;
			}
		}
	}
}
