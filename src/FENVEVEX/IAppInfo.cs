using System;
using System.Collections;
using UnityEngine;

namespace FENVEVEX
{
	public abstract class IAppInfo
	{
		private string _bundleName = string.Empty;
		private string _IDFA = string.Empty;

		#region ABSTRACT
		/// <summary>
		/// Initializes the app info
		/// </summary>
		public abstract void Init();

		/// <summary>
		/// Allows to know the available space in the device
		/// </summary>
		/// <returns>The free space.</returns>
		public abstract long DeviceFreeSpace();

		/// <summary>
		/// Returns the locale language of the device
		/// </summary>
		/// <returns>The locale language.</returns>
		public abstract string GetLocaleLanguage();

		/// <summary>
		/// Info: It is called from native iOS side 'GotIDFA'
		/// Debug: It is called from Unity GUI 'Log IOS'    
		/// In order to  retrieve the IDFA (iOS 6+ and MAC/AD Hush/AD Blocker disable)
		/// </summary>
		/// <param name="msg">Message.</param>
		public abstract void DeviceLog(string msg);
		/// Info: It is called from native iOS side 'ValidateReceipt'
		/// <summary>
		/// Checks the app authenticity (works for iOS side only).
		/// </summary>
		/// <returns>The app authenticity.</returns>
		public abstract IEnumerator CheckAppAuthenticity();

		/// <summary>
		/// Returns the play clip event data.
		/// </summary>
		/// <returns>The play clip event data.</returns>
		/// <param name="ch">Level of effectiveness of a marketing campaign.</param>
		/// <param name="pn">Name of the app on the store.</param>
		/// <param name="currencyCode">Currency code (ISO).</param>
		/// <param name="av">Version of the app.</param>
		public abstract string GetPlayClipEventData(string ch, string pn, string currencyCode, float av);
		#endregion

		#region Properties and Setters
		/// <summary>
		/// true if app is genuine
		/// </summary>
		public bool IsGenuine { get; protected set; }

		/// <summary>
		/// Gets the bundle version of the app.
		/// </summary>
		/// <value>The bundle version.</value>
		public string BundleVersion { get { return Application.version; } }

		/// <summary>
		/// Compares the versions.
		/// </summary>
		/// <returns>The versions.</returns>
		/// <param name="v1">V1.</param>
		/// <param name="v2">V2.</param>
		public int CompareVersions(string v1, string v2)
		{
			// Returns a negative, zero or positive number, like a comparer; for example "1.10" vs
			// "1.9" gives 10 - 9 = 1.
			if (v1 == v2)
				return 0;

			string[] v1Arr = v1.Split('.');
			string[] v2Arr = v2.Split('.');

			for (int i = 0, n = Mathf.Min(v1Arr.Length, v2Arr.Length); i < n; i++)
			{
				if (v1Arr[i] != v2Arr[i])
				{
					int a1 = 0;
					int a2 = 0;
					// A part that is not a number counts as 0, so "1.a" equals "1.0" at that
					// position.
					int.TryParse(v1Arr[i], out a1);
					int.TryParse(v2Arr[i], out a2);

					return a1 - a2;
				}
			}

			// all parts are equals, the lenght must be the determinant now
			return v1Arr.Length - v2Arr.Length;
		}

		/// <summary>
		/// Creates the play clips data.
		/// </summary>
		/// <returns>The play clips data.</returns>
		/// <param name="ch">Level of effectiveness of a marketing campaign.</param>
		/// <param name="pn">Name of the app on the store.</param>
		/// <param name="os">Name the platform where the app is running.</param>
		/// <param name="co">Country Code (ISO 3166) (integ.).</param>
		/// <param name="or">Force a return to be the country state ISO 3166-2.</param>
		/// <param name="currencyCode">Currency code (ISO).</param>
		/// <param name="av">Version of the app.</param>
		public Hashtable CreatePlayClipsData(string ch, string pn, string os, string co, string or, string currencyCode, float av)
		{
			string deviceId = GetDeviceId();
			Hashtable playClipsData = new Hashtable();

			playClipsData.Add("ch", ch);
			playClipsData.Add("p1", string.Empty);
			playClipsData.Add("p2", string.Empty);
			playClipsData.Add("pc", currencyCode);
			playClipsData.Add("pn", pn);
			playClipsData.Add("ppv", os.ToUpper());
			// -1 and the empty p1/p2 are fixed values that every call sends.
			playClipsData.Add("pp", -1);
			playClipsData.Add("ai", "YOUR_APP_ID");
			playClipsData.Add("co", co);
			playClipsData.Add("or", or);
			playClipsData.Add("os", os);
			playClipsData.Add("osv", GetOSVersion());
			playClipsData.Add("ui", deviceId);
			playClipsData.Add("av", av);
			playClipsData.Add("sdkv", "1.1");

			return playClipsData;
		}

		/// <summary>
		/// Returns the device Identifier (for Web player, Unity Editor, etc) iOS has another implementation  see NativeUtilsiOS.
		/// </summary>
		/// <returns>The identifier.</returns>
		public abstract string GetDeviceId();

		/// <summary>
		/// Returns the IOS version (for Web player, Unity Editor, etc) iOS has another implementation see NativeUtilsiOS.
		/// </summary>
		/// <returns>The OS version.</returns>
		public abstract string GetOSVersion();

		/// <summary>
		/// Gets or sets the name of the bundle.
		/// </summary>
		/// <value>The name of the bundle.</value>
		public string BundleName
		{
			get { return _bundleName; }
			set { _bundleName = value; }
		}

		/// <summary>
		/// Gets or sets the IDFA.
		/// </summary>
		/// <value>The ID for advertisement.</value>
		public string IDFA
		{
			get { return _IDFA; }
			set { _IDFA = value; }
		}
		#endregion



	}
}
