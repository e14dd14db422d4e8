// Host API of the engine stand-in: what the Android device shows and how the host answers it (not engine API).
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Player
	{
		public sealed class Dialog
		{
			public readonly string Title;
			public readonly string Message;
			public readonly string[] Buttons;
			internal readonly string m_callbackObject;
			internal readonly string m_callbackMethod;

			internal Dialog(string title, string message, string[] buttons, string callbackObject, string callbackMethod)
			{
				Title = title;
				Message = message;
				Buttons = buttons;
				m_callbackObject = callbackObject;
				m_callbackMethod = callbackMethod;
			}
		}

		// The native dialogs on screen, oldest first.
		public static IReadOnlyList<Dialog> Dialogs
		{
			get { return AndroidBridge.s_dialogs; }
		}

		// Presses a button (0-based, in label order) of the newest dialog: it closes, and a dialog that asked for an answer
		// sends the index, as text, to its callback object, as the device does.
		public static void PressDialogButton(int button)
		{
			List<Dialog> dialogs = AndroidBridge.s_dialogs;
			Dialog dialog = dialogs[dialogs.Count - 1];
			dialogs.RemoveAt(dialogs.Count - 1);
			if (dialog.m_callbackObject != null)
			{
				UnityPlayer.UnitySendMessage(dialog.m_callbackObject, dialog.m_callbackMethod, button.ToString());
			}
		}

		// Free bytes of the device's storage, as its bridge reports them (default 8 GiB).
		public static void SetDeviceFreeSpace(long bytes)
		{
			AndroidBridge.s_freeSpace = bytes;
		}

		// How many times the app asked the device to go to the background (the back key at the root screen).
		public static int TaskMovedToBackCount
		{
			get { return UnityPlayerActivity.s_movedToBack; }
		}
	}
}
