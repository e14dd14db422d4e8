// Stand-in for the game's Android plugin class com.BrinetroGames.Plugin.AndroidBridge, for the members AndroidAppInfo, AndroidMessageBox,
// AndroidShare and AndroidPushNotification call (not the plugin's code). This device refuses every licence and integrity check.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	[JavaClass("com.BrinetroGames.Plugin.AndroidBridge")]
	internal sealed class AndroidBridge
	{
		const int NotLicensed = 0x231;
		const long DefaultFreeSpace = 8L * 1024 * 1024 * 1024;

		internal static readonly List<Player.Dialog> s_dialogs = new List<Player.Dialog>();
		internal static readonly List<Player.Share> s_shares = new List<Player.Share>();
		internal static long s_freeSpace = DefaultFreeSpace;
		static AndroidBridge s_instance = new AndroidBridge();

		int m_licenseResult = -1;
		bool m_safetyCheckStarted;
		string m_callbackObject;
		string m_callbackMethod;

		static AndroidBridge()
		{
			Player.OnReset += () =>
			{
				s_dialogs.Clear();
				s_shares.Clear();
				s_freeSpace = DefaultFreeSpace;
				s_instance = new AndroidBridge();
			};
		}

		public static AndroidBridge instance()
		{
			return s_instance;
		}

		public void setContext(UnityPlayerActivity context)
		{
		}

		public long GetFreeMemory()
		{
			return s_freeSpace;
		}

		public void CheckLicense(string publicKey)
		{
			m_licenseResult = NotLicensed;
		}

		// -1 while no answer has come.
		public int GetLicenseResult()
		{
			return m_licenseResult;
		}

		public void LicenseCleanUp()
		{
			m_licenseResult = -1;
		}

		// Not installed from the store.
		public bool VerifyInstaller()
		{
			return false;
		}

		// No signature of the package is trusted.
		public string[] GetSignatures()
		{
			return null;
		}

		public bool SafetyCheckAsync(string publicKey)
		{
			m_safetyCheckStarted = true;
			return true;
		}

		public bool IsSafetyCheckFinished()
		{
			return m_safetyCheckStarted;
		}

		// The attestation's three parts (header, payload, signature): a device that fails both integrity verdicts, unsigned.
		public string GetSafetyCheckResult(int section)
		{
			string[] parts = { "{\"alg\":\"none\"}", "{\"ctsProfileMatch\":false,\"basicIntegrity\":false}", "" };
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(parts[section])).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public void Show(string title, string message, string[] buttons)
		{
			s_dialogs.Add(new Player.Dialog(title, message, buttons, null, null));
		}

		public void setInputCallback(string gameObjectName, string methodName)
		{
			m_callbackObject = gameObjectName;
			m_callbackMethod = methodName;
		}

		public void ShowWithResponse(string title, string message, string[] buttons)
		{
			s_dialogs.Add(new Player.Dialog(title, message, buttons, m_callbackObject, m_callbackMethod));
		}

		// The share sheet opens with the text (and the image file).
		public void Share(string text)
		{
			s_shares.Add(new Player.Share(text, null));
		}

		public void ShareWithImage(string text, string imagePath)
		{
			s_shares.Add(new Player.Share(text, imagePath));
		}

		// The push registration token for the sender (the project number), given back at once; stable for a device.
		public string GetGCMToken(string projectNumber)
		{
			return SystemInfo.deviceUniqueIdentifier + ":APA91b" + projectNumber;
		}
	}
}
