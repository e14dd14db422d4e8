/*
 * App info backend for iOS that forwards each query to native functions linked into the app binary
 * through DllImport "__Internal". Init calls the native initialisation and caches BundleName,
 * which stays unset until Init runs. GetPlayClipEventData parses the native country JSON and
 * passes its country and origin to CreatePlayClipsData with the platform name iOS.
 * CheckAppAuthenticity sets IsGenuine to true after yielding one frame.
 */
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FENVEVEX
{
	public class iOSAppInfo : IAppInfo
	{

		[DllImport("__Internal")]
		public static extern void _NativeInit();

		[DllImport("__Internal")]
		public static extern string _BundleName();

		[DllImport("__Internal")]
		public static extern long _DeviceFreeSpace();

		[DllImport("__Internal")]
		public static extern string _LocaleLanguage();

		[DllImport("__Internal")]
		public static extern void _DeviceLog(string msg);

		[DllImport("__Internal")]
		public static extern string _GetDeviceId();

		[DllImport("__Internal")]
		public static extern string _GetCountry();

		[DllImport("__Internal")]
		public static extern string _GetOSVersion();

		public iOSAppInfo() : base() { }

		public override void Init()
		{
			_NativeInit();
			BundleName = _BundleName();
		}

		public override long DeviceFreeSpace()
		{
			return _DeviceFreeSpace();
		}

		public override string GetLocaleLanguage()
		{
			return _LocaleLanguage();
		}

		public override void DeviceLog(string msg)
		{
			_DeviceLog(msg);
		}

		public override IEnumerator CheckAppAuthenticity()
		{
			yield return null;
			IsGenuine = true;
		}
		
		public override string GetPlayClipEventData(string ch, string pn, string currencyCode, float av)
		{
			var json = GetCountry();
			var data = Json.jsonDecode(json) as Hashtable;
			// A missing key or empty value becomes an empty string. For example, {"country":"ES"}
			// gives country ES and an empty origin.
			string country = data["country"] != null && !string.IsNullOrEmpty((string)data["country"])
				? (string)data["country"]
				: string.Empty;
			
			string origin = data["origin"] != null && !string.IsNullOrEmpty((string)data["origin"])
							? (string) data["origin"]
							: string.Empty;
			
			Hashtable pcData = CreatePlayClipsData(ch, pn, "iOS", country, origin, currencyCode, av);
			string jsonPcData = Json.jsonEncode(pcData);
			return jsonPcData;
		}
		
		public override string GetDeviceId()
		{
			return _GetDeviceId();
		}

		public string GetCountry()
		{
			return _GetCountry();
		}
		
		public override string GetOSVersion()
		{
			return _GetOSVersion();
		}
	}
}
