// Stand-in for the game's Android plugin class com.BrinetroGames.Plugin.IAPAndroid, the store, for the members AndroidPurchases calls
// (not the plugin's code). The store answers unpaid: it initialises, a buy fails with code 1 (not paid) and a restore finds nothing,
// unless the host made a product paid (Player.SetStorePurchase). Answers go by UnitySendMessage on the next frame, as the device's do.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	[JavaClass("com.BrinetroGames.Plugin.IAPAndroid")]
	internal sealed class IAPAndroid
	{
		const string NotPaid = "1";

		internal static readonly Dictionary<string, string[]> s_prices = new Dictionary<string, string[]>();
		internal static readonly List<string> s_paid = new List<string>();
		static IAPAndroid s_instance = new IAPAndroid();

		readonly List<string> m_products = new List<string>();
		string m_callbackObject;
		string m_restoreCompleteCallback;
		string m_restoreCallback;
		string m_buyFailedCallback;
		string m_buyCompleteCallback;
		int m_orders;

		static IAPAndroid()
		{
			Player.OnReset += () =>
			{
				s_prices.Clear();
				s_paid.Clear();
				s_instance = new IAPAndroid();
			};
		}

		public static IAPAndroid instance()
		{
			return s_instance;
		}

		public void setContext(UnityPlayerActivity context)
		{
		}

		public void RequestProductsData(string[] productIds, string callbackObject, string initializeCallback, string restoreCompleteCallback,
			string restoreCallback, string buyFailedCallback, string buyCompleteCallback, bool update, string licenseKey)
		{
			m_products.Clear();
			m_products.AddRange(productIds);
			m_callbackObject = callbackObject;
			m_restoreCompleteCallback = restoreCompleteCallback;
			m_restoreCallback = restoreCallback;
			m_buyFailedCallback = buyFailedCallback;
			m_buyCompleteCallback = buyCompleteCallback;
			SendLater(initializeCallback, "1");
		}

		// {"Price":"1.99","PriceWithFormat":"$1.99"} for a requested product unless the host set its price; {} for any other.
		public string GetPrices(string productId)
		{
			if (!m_products.Contains(productId))
			{
				return "{}";
			}
			string[] price;
			if (!s_prices.TryGetValue(productId, out price))
			{
				price = new[] { "1.99", "$1.99" };
			}
			return "{\"Price\":\"" + price[0] + "\",\"PriceWithFormat\":\"" + price[1] + "\"}";
		}

		public string GetCurrencyCode()
		{
			return "USD";
		}

		// A paid product ends with the purchase's data, as the store gives it; any other with the store's response code.
		public void Buy(string productId)
		{
			if (!s_paid.Contains(productId))
			{
				SendLater(m_buyFailedCallback, NotPaid);
				return;
			}
			m_orders++;
			string purchase = string.Format("{{\"orderId\":\"GPA.0000-0000-0000-{0:D5}\",\"productId\":\"{1}\",\"purchaseTime\":{2},\"purchaseState\":0,\"purchaseToken\":\"{3}\"}}",
				m_orders, productId, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), "token." + productId + "." + SystemInfo.deviceUniqueIdentifier);
			SendLater(m_buyCompleteCallback, purchase);
		}

		// Each owned product id, then "1" (restore done).
		public void RestorePurchases()
		{
			RestorePurchasesWithCallback(m_restoreCompleteCallback);
		}

		public void RestorePurchasesWithCallback(string callbackName)
		{
			foreach (string productId in s_paid)
			{
				SendLater(m_restoreCallback, productId);
			}
			SendLater(callbackName, "1");
		}

		public void ConsumePurchase(string productId)
		{
			s_paid.Remove(productId);
		}

		// Disconnects from the store: products must be requested again.
		public void UnbindBillingService()
		{
			m_products.Clear();
		}

		void SendLater(string methodName, string message)
		{
			Coroutines.Start(null, Send(m_callbackObject, methodName, message));
		}

		static IEnumerator Send(string gameObjectName, string methodName, string message)
		{
			yield return null;
			UnityPlayer.UnitySendMessage(gameObjectName, methodName, message);
		}
	}
}
