/*
 * Reports Android device details and decides whether the running app is genuine, reaching native
 * code through a singleton bridge object fetched from a Java class. Each bridge method repeats the
 * same steps: get the current Unity activity, fetch the singleton through its static instance
 * method, hand it the activity with setContext, then make one call and return its value, or a
 * default when the call isn't made. CheckAppAuthenticity is a coroutine that chains these calls.
 * It starts a license check and polls it each frame, cleans it up, then checks the installer and
 * signatures. It then starts an attestation, polls it and sends the resulting token to the backend
 * for validation, and IsGenuine ends true only if all five checks pass.
 */
namespace FENVEVEX {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;

	public class AndroidAppInfo : IAppInfo {

		// Response codes
		public static int LICENSED = 0x100;
		/// <summary>
		/// CheckAppAuthenticity compares only against LICENSED, so these two codes, like any other
		/// code that isn't -1, count as a failed license check.
		/// </summary>
		public static int NOT_LICENSED = 0x231;
		public static int RETRY = 0x123;

		public AndroidAppInfo() {
		}

		public override void Init() {
		}

		public override void DeviceLog(string msg) {
		}

		public override string GetLocaleLanguage() {
			return Application.systemLanguage.ToString();
		}

		/// <summary>
		/// Returns the bridge's GetFreeMemory value as a long, or 0 when the bridge call isn't
		/// made.
		/// </summary>
		public override long DeviceFreeSpace() {
			long freeSpace = 0L;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						freeSpace = pluginInstance.Call<long>("GetFreeMemory");
					}
				}
			}
			return freeSpace;
		}

		/// <summary>
		/// Must run as a coroutine because it yields one frame per poll while the native license
		/// and attestation results are pending; IsGenuine is written only once, at the very end.
		/// </summary>
		public override IEnumerator CheckAppAuthenticity() {
			bool genuine = Application.genuine;
			// The same configured key is passed both to the license check and to the attestation
			// start.
			string m_PublicKey_Base64 = Config.GetString(Config.platformString, "LicenseKey");
			// Call License Verification
			CheckLicense(m_PublicKey_Base64);
			int lvlCode = -1;
			// GetLicenseResult answers -1 while the native check is still pending, so this loop
			// waits a frame per poll until any other code arrives.
			while((lvlCode = GetLicenseResult())== -1) {
				yield return null;
			}
			bool lvlValid = (lvlCode == LICENSED);
			// Cleanup is called only after a final code has been read, and before the installer
			// and signature checks.
			LicenseCleanUp();
			bool verified = VerifyInstaller();
			string[] sigs = GetSignatures();
			// Only a null array fails this check; an empty array passes here, and the validator
			// below then receives an empty signature.
			bool packageSigned = (sigs!=null);

			// Now we check Safety Net
			bool safetyCheck = SafetyCheckAsync(m_PublicKey_Base64);
			if(safetyCheck) {
				while(!IsSafetyCheckDone()) {
					yield return null;
				}
				string safetyResult = GetSafetyCheckResult();
				// Reset to false so that only an explicit isValid of true from the backend makes
				// this check pass; an empty token, a failed call or a status other than 1 all
				// leave it false.
				safetyCheck = false;
				if(!string.IsNullOrEmpty(safetyResult)) {
					Hashtable vars = new Hashtable();
					vars["jws"] = safetyResult;
					// Sends the first signature, or an empty string when the array is null or
					// empty.
					vars["signature"] = sigs == null?string.Empty : sigs.Length > 0 ? sigs[0] : string.Empty;
					string playerId = SynoRo.SynoRoRoot.PlayerID;
					// UserId is sent empty when the player id equals the device identifier;
					// otherwise it carries the player id.
					vars["UserId"] = playerId.Equals(SystemInfo.deviceUniqueIdentifier) ? string.Empty : playerId;
					vars["DeviceId"] = SystemInfo.deviceUniqueIdentifier;
					HYAsyncResult result = new HYAsyncResult();
					// Waits for the backend call, which queues behind other backend calls and may
					// be retried while the server reports busy.
					yield return HYRoot.StartCo(HYAmazonBackEnd.CallMethod("safetynetvalidator",vars,result));
					if(result.Status == 1) {
						safetyCheck = result.GetBool("isValid");
					}
				}
			}
			// Example: a licensed, verified and signed build whose attestation didn't start still
			// ends with IsGenuine false.
			IsGenuine = genuine && lvlValid && verified && packageSigned && safetyCheck;
		}

		public void CheckLicense(string key) {
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						pluginInstance.Call("CheckLicense",key);
					}
				}
			}	
		}

		/// <summary>
		/// Starts at -1, the same value CheckAppAuthenticity treats as still pending, so the poll
		/// keeps waiting when the bridge call isn't made.
		/// </summary>
		public int GetLicenseResult() {
			int value = -1;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<int>("GetLicenseResult");
					}
				}
			}	
			return value;
		}

		public void LicenseCleanUp() {
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						pluginInstance.Call("LicenseCleanUp");
					}
				}
			}	
		}

		/// <summary>
		/// Defaults to true, so this check passes when the bridge call isn't made.
		/// </summary>
		public bool VerifyInstaller() {
			bool value = true;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<bool>("VerifyInstaller");
					}
				}
			}
			return value;
		}

		public string[] GetSignatures() {
			string[] value = null;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<string[]>("GetSignatures");
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Returns whether the native attestation request was started; false makes
		/// CheckAppAuthenticity skip both the polling and the validation.
		/// </summary>
		public bool SafetyCheckAsync(string key) {
			bool started = false;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						started = pluginInstance.Call<bool>("SafetyCheckAsync",key);
					}
				}
			}
			return started;
		}

		/// <summary>
		/// Fetches the three token sections by JwsSection index and joins them with dots into the
		/// compact header.payload.signature form that is sent as jws.
		/// </summary>
		public string GetSafetyCheckResult() {
			string jwsResult = null;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						string jsonHeader = pluginInstance.Call<string>("GetSafetyCheckResult",(int)JwsSection.First);
						string jsonPayload = pluginInstance.Call<string>("GetSafetyCheckResult",(int)JwsSection.Second);
						string signature = pluginInstance.Call<string>("GetSafetyCheckResult",(int)JwsSection.Third);
						jwsResult = string.Format("{0}.{1}.{2}",jsonHeader,jsonPayload,signature);
					}
				}
			}
			return jwsResult;
		}

		/// <summary>
		/// Polled once per frame by CheckAppAuthenticity after a successful SafetyCheckAsync;
		/// GetSafetyCheckResult is read only once this returns true.
		/// </summary>
		public bool IsSafetyCheckDone() {
			bool finished = false;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.AndroidBridge")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						finished = pluginInstance.Call<bool>("IsSafetyCheckFinished");
					}
				}
			}
			return finished;
		}

		/// <summary>
		/// This method, GetCountry and GetOSVersion go through a different bridge class than the
		/// methods above, with the same activity and setContext steps.
		/// </summary>
		public override string GetDeviceId() {
			string value = string.Empty;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.PlayClips")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<string>("getUserId");
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Returns the Java object itself so that callers can read several values from it, as
		/// GetPlayClipEventData does.
		/// </summary>
		public AndroidJavaObject GetCountry() {
			AndroidJavaObject value = null;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.PlayClips")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<AndroidJavaObject>("getCountry");
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Reads the ISO country and the origin country from the country object, builds the event
		/// table with the platform "Android", and encodes it as JSON.
		/// </summary>
		public override string GetPlayClipEventData(string ch,string pn,string currencyCode,float av) {
			AndroidJavaObject country = GetCountry();
			string countryIso = country.Call<string>("getCountryIso");
			string originCountry = country.Call<string>("getOriginCountry");
			Hashtable PlayClipsEvent = CreatePlayClipsData(ch,pn,"Android",countryIso,originCountry,currencyCode,av);
			string value = Json.jsonEncode(PlayClipsEvent);
			return value;
		}

		public override string GetOSVersion() {
			string value = string.Empty;
			using(AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass plugin = new AndroidJavaClass("com.BrinetroGames.Plugin.PlayClips")) {
					if(plugin!=null) {
						AndroidJavaObject pluginInstance = plugin.CallStatic<AndroidJavaObject>("instance");
						pluginInstance.Call("setContext",currentActivity);
						value = pluginInstance.Call<string>("getOperatingSystemVersion");
					}
				}
			}
			return value;
		}
	}
}
