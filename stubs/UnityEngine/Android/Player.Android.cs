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

		public sealed class Share
		{
			public readonly string Text;
			// The image file shared with the text; null for text alone.
			public readonly string ImagePath;

			internal Share(string text, string imagePath)
			{
				Text = text;
				ImagePath = imagePath;
			}
		}

		public sealed class LocalNotification
		{
			public readonly string Title;
			public readonly string Text;
			// Seconds from when it was scheduled.
			public readonly float Delay;
			public readonly int Id;

			internal LocalNotification(string title, string text, float delay, int id)
			{
				Title = title;
				Text = text;
				Delay = delay;
				Id = id;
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

		// What the app gave the device's share sheet, oldest first.
		public static IReadOnlyList<Share> Shares
		{
			get { return AndroidBridge.s_shares; }
		}

		// The local notifications scheduled on the device (cancelling them all empties the list).
		public static IReadOnlyList<LocalNotification> LocalNotifications
		{
			get { return LocalNotificationPlugin.s_scheduled; }
		}

		// The store's price of a product, as GetPrices gives it (default "1.99" and "$1.99"; currency "USD"); ids as the game requests them, lower case.
		public static void SetStorePrice(string productId, string price, string priceWithFormat)
		{
			IAPAndroid.s_prices[productId] = new[] { price, priceWithFormat };
		}

		// The account has paid for the product: buying it completes, and restores report it, until the game consumes it.
		public static void SetStorePurchase(string productId)
		{
			IAPAndroid.s_paid.Add(productId);
		}

		// The PlayClips content server's folder (layout in PlayClipsSdk.cs); none by default, so downloads end with errors.
		public static void SetPlayClipsContentFolder(string path)
		{
			PlayClipsSdk.s_contentFolder = path;
		}

		// Seconds the PlayClips content server takes to answer a load (none by default: it completes on the next frame).
		public static void SetPlayClipsServerDelay(float seconds)
		{
			PlayClipsSdk.s_delay = seconds;
		}

		// The statistics events sent to the PlayClips SDK, oldest first: TYPE|appId|appVersion[|channels|p1|p2].
		public static IReadOnlyList<string> PlayClipsEvents
		{
			get { return PlayClipsSdk.s_events; }
		}
	}
}
