/*
 * Drives in-app purchases through a native billing plugin object. Init, or
 * RestorePurchasesWithCallback, looks up the plugin singleton and stores it with the current
 * activity. GetPrices, Buy, ConsumePurchase, RestorePurchases, UpdateProducts and the unbind
 * methods all use that stored object, so one of those two must have run first. Product ids are
 * lowercased before they reach the plugin, and restores first ask the backend for the player's
 * first purchase.
 */
namespace FENVEVEX {
	using System;
	using System.Collections;
	using UnityEngine;

	public class AndroidPurchases : IPurchases {
		private AndroidJavaObject plugin;
		private AndroidJavaObject activityContext;

		public AndroidPurchases() {}

		public override IEnumerator Init(string[] productIdentifiers) {
			// RetryInit gates the request and is cleared once a request is sent, so repeated calls
			// do nothing until the flag is set again; the ids are lowercased in the caller's own
			// array, e.g. "Pack_A" becomes "pack_a" there too.
			if(RetryInit) {
				for(int i = 0;i<productIdentifiers.Length;i++) {
					productIdentifiers[i] = productIdentifiers[i].ToLower();
				}
				RequestProductData(productIdentifiers);
				RetryInit = false;
			}
			yield return null;
		}

		public override IEnumerator UpdateProducts(string[] productIdentifiers) {
			if(RetryInit) {
				for(int i = 0;i<productIdentifiers.Length;i++) {
					productIdentifiers[i] = productIdentifiers[i].ToLower();
				}
				// Reuses the plugin stored by Init, and passes true where Init passes false.
				RequestNewProducts(productIdentifiers);
				RetryInit = false;
			}
			yield return null;
		}
		
		public override string GetPrices(string productId) {
			return plugin.Call<string>("GetPrices",productId.ToLower());
		}

		public override IEnumerator Buy(string productId) {
			plugin.Call("Buy",productId.ToLower());
			yield return null;
		}

		public override IEnumerator RestorePurchases() {
			HYAsyncResult result = new HYAsyncResult();
			// The backend lookup completes before the plugin restore starts; its result is
			// forwarded to the root object only when the status is 1.
			yield return HYRoot.StartCo(GetFirstPurchase(result,"RestorePurchasesCallback"));
			plugin.Call("RestorePurchases");
			yield return null;
		}
		
		public override IEnumerator RestorePurchasesWithCallback(string callbackName) {
			HYAsyncResult result = new HYAsyncResult();
			yield return HYRoot.StartCo(GetFirstPurchase(result,"RestorePurchasesCallback"));
			// Looks the plugin up again and overwrites the stored plugin and activity, then asks
			// for a restore that reports to callbackName.
			using(AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				activityContext = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass pluginClass = new AndroidJavaClass("com.BrinetroGames.Plugin.IAPAndroid")) {
					if(pluginClass!=null) {
						plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
						plugin.Call("setContext",activityContext);
						plugin.Call("RestorePurchasesWithCallback",callbackName);
					}
				}	
			}
			yield return null;
		}

		public override void GetCurrencyCode() {
			CurrencyCode = plugin.Call<string>("GetCurrencyCode");
		}

		public override void ConsumePurchase(string productId) {
			plugin.Call("ConsumePurchase",productId.ToLower());
		}

		/// <summary>
		/// Returns a new lowercased copy and leaves the input array unchanged.
		/// </summary>
		public override string[] GetPuchasesIds(string[] games) {
			string[] value = new string[games.Length];
			for(int i = 0;i<games.Length;i++) {
				value[i] = games[i].ToLower();
			}
			return value;
		}

		public override void RemoveObserver() {
			plugin.Call("UnbindBillingService");
		}

		public override void Reset() {
			plugin.Call("UnbindBillingService");
		}

		/// <summary>
		/// Passes the ids, a receiver name, five callback method names, the false flag and the
		/// configured license key in a fixed argument order that the plugin call depends on.
		/// </summary>
		private void RequestProductData(string[] productIdentifiers) {
			string licenseKey = Config.GetString(Config.platformString, "LicenseKey");
			using(AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				activityContext = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
				using(AndroidJavaClass pluginClass = new AndroidJavaClass("com.BrinetroGames.Plugin.IAPAndroid")) {
					if(pluginClass!=null) {
						plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
						plugin.Call("setContext",activityContext);
						plugin.Call(	"RequestProductsData",
										productIdentifiers,
										"Globals",
										"InitializeCallback",
										"RestorePurchasesCompleteCallback",
										"RestorePurchasesCallback",
										"BuyFailedCallback",
										"BuyCompleteCallback",
										false,
										licenseKey);
					}
				}	
			}
		}

		private void RequestNewProducts(string[] productIdentifiers) {
			string licenseKey = Config.GetString(Config.platformString, "LicenseKey");
			plugin.Call(	"RequestProductsData",
							productIdentifiers,
							"Globals",
							"InitializeCallback",
							"RestorePurchasesCompleteCallback",
							"RestorePurchasesCallback",
							"BuyFailedCallback",
							"BuyCompleteCallback",
							true,
							licenseKey);
		}

		/// <summary>
		/// Sends the ranking user id when logged in, otherwise the local unique id, and sends it
		/// empty if it equals the device identifier. On status 1 the FirstPurchase string is sent
		/// to callbackName on the root object; any other result sends nothing.
		/// </summary>
		private static IEnumerator GetFirstPurchase(HYAsyncResult result,string callbackName) {
			Hashtable vars = new Hashtable();
			string playerId = HYRoot.LocalUniqueId;
			if(HYRoot.Ranking.IsLoggedIn) {
				playerId = HYRoot.Ranking.UserID;
			}
			vars["UserId"] = playerId.Equals(SystemInfo.deviceUniqueIdentifier) ? string.Empty : playerId;
			vars["DeviceId"] = SystemInfo.deviceUniqueIdentifier;
			yield return HYRoot.StartCo(HYAmazonBackEnd.CallMethod("getfirstpurchase",vars,result));
			if(result.Status == 1) { 
				string gameId = result.GetString("FirstPurchase");
				HYRoot.Instance.gameObject.SendMessage(callbackName,gameId);
			}
		}
	}
}
