// Stand-in for the Unity engine's Input, Touch and their enums, fed by the host through Player.Input.cs (engine API used by src/; not the engine's code).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static bool s_touchSupported;
		internal static Touch[] s_touches;
		internal static Vector3 s_mousePosition;
		internal static DeviceOrientation s_deviceOrientation;
		internal static readonly HashSet<string> s_buttons = new HashSet<string>();
		internal static readonly HashSet<int> s_mouseHeld = new HashSet<int>();
		internal static readonly HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
		// The frame in which a press or a release is seen, so Down and Up hold for that one frame.
		internal static readonly Dictionary<int, int> s_mouseDownFrame = new Dictionary<int, int>();
		internal static readonly Dictionary<int, int> s_mouseUpFrame = new Dictionary<int, int>();
		internal static readonly Dictionary<KeyCode, int> s_keyUpFrame = new Dictionary<KeyCode, int>();

		static Input()
		{
			Player.OnReset += ResetState;
			ResetState();
		}

		static void ResetState()
		{
			s_touchSupported = true;
			s_touches = new Touch[0];
			s_mousePosition = Vector3.zero;
			s_deviceOrientation = DeviceOrientation.Portrait;
			s_buttons.Clear();
			s_mouseHeld.Clear();
			s_keysHeld.Clear();
			s_mouseDownFrame.Clear();
			s_mouseUpFrame.Clear();
			s_keyUpFrame.Clear();
		}

		// The frame that the host's change between two frames is seen in.
		internal static int NextFrame
		{
			get { return Time.s_FrameCount + 1; }
		}

		static bool InFrame<K>(Dictionary<K, int> frames, K key)
		{
			int frame;
			return frames.TryGetValue(key, out frame) && frame == Time.s_FrameCount;
		}

		public static bool touchSupported
		{
			get { return s_touchSupported; }
		}

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return s_mousePosition; }
		}

		public static bool GetMouseButtonDown(int button)
		{
			return InFrame(s_mouseDownFrame, button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return InFrame(s_mouseUpFrame, button);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return InFrame(s_keyUpFrame, key);
		}

		// Buttons of the project's input settings (e.g. "Accelerate"), held while the host holds them.
		public static bool GetButton(string buttonName)
		{
			return s_buttons.Contains(buttonName);
		}

		public static DeviceOrientation deviceOrientation
		{
			get { return s_deviceOrientation; }
		}
	}
}
