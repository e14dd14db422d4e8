/*
 * Purchase backend for iOS that forwards each operation to native store functions linked into the
 * app. Init and UpdateProducts send their product request only while RetryInit is true, then clear
 * it, so later calls skip the request until RetryInit is set again. The Buy and restore coroutines
 * call native code and yield one frame without returning a result. GetCurrencyCode stores the
 * native code in CurrencyCode instead of returning it.
 */
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FENVEVEX
{
	public class iOSPurchases : IPurchases
	{
		[DllImport("__Internal")]
		private static extern void _RequestProductData(string[] productIdentifiers, int arrayCount);
		
		[DllImport("__Internal")]
		private static extern void _RequestNewProductData(string[] productIdentifiers, int arrayCount);
		
		[DllImport("__Internal")]
		private static extern string _GetPrices(string productId);

		[DllImport("__Internal")]
		private static extern void _Buy(string productId);

		[DllImport("__Internal")]
		private static extern void _RestorePurchases();
		
		[DllImport("__Internal")]
		private static extern void _RestorePurchasesWithCallback(string callbackName);

		[DllImport("__Internal")]
		private static extern string _GetCurrencyCode();

		[DllImport("__Internal")]
		private static extern void _RemoveObserver();

		public iOSPurchases() : base() { }

		public override IEnumerator Init(string[] productIdentifiers)
		{
			if (RetryInit)
			{
				// The array length is passed alongside because the native side receives no length
				// with a marshalled string array.
				_RequestProductData(productIdentifiers, productIdentifiers.Length);
				RetryInit = false;
			}
			yield return null;
		}

		public override IEnumerator UpdateProducts(string[] productIdentifiers)
		{
			if (RetryInit)
			{
				// Uses the separate native request for new product data, under the same RetryInit
				// gate as Init.
				_RequestNewProductData(productIdentifiers, productIdentifiers.Length);
				RetryInit = false;
			}
			yield return null;
		}

		public override string GetPrices(string productId)
		{
			return _GetPrices (productId);
		}

		public override IEnumerator Buy(string productId)
		{
			_Buy(productId);
			yield return null;
		}

		public override IEnumerator RestorePurchases()
		{
			_RestorePurchases();
			yield return null;
		}
		
		public override IEnumerator RestorePurchasesWithCallback(string callbackName)
		{
			_RestorePurchasesWithCallback(callbackName);
			yield return null;
		}

		public override void GetCurrencyCode()
		{
			CurrencyCode = _GetCurrencyCode();
		}

        public override string[] GetPuchasesIds(string[] games)
        {
            // Uses the same scheme as PHPurchases: for each game, the lowercased name followed by
            // the lowercased name plus SUF_FREE_PURCHASE, so n games give 2n ids in pairs.
            string[] productIds = new string[games.Length * 2];
            for (var i = 0; i < games.Length; i++)
            {
                productIds[2 * i] = games[i].ToLower();
                productIds[(2 * i) + 1] = games[i].ToLower() +
                                          SynoRo.PurchasesManager.SUF_FREE_PURCHASE;
            }
            return productIds;
        }
        
        public override void ConsumePurchase(string productId)
        {
        }
        
		public override void RemoveObserver()
		{
			_RemoveObserver();
		}

		public override void Reset()
		{
		}
	}
}
