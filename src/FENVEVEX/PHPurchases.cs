/*
 * Simulates a store with no native plugin. Each asynchronous operation waits tPurchasePH seconds
 * and then uses SendMessage to send its callback to the HYRoot instance's GameObject. Init and
 * UpdateProducts report "1". Buy reports a JSON table holding only osId "3". Each restore sends
 * one message per entry of restoredPurchases and then a completion message. The IEnumerator
 * methods have to run as coroutines for the WaitForSeconds delay to take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

/**
 * Dummy Purchases
 */
namespace FENVEVEX
{
    public class PHPurchases : IPurchases
    {
        /// <summary>
        /// Empty, so both restore methods send only their completion message.
        /// </summary>
        private readonly string[] restoredPurchases = new string[] { };
		/// <summary>
		/// Seconds that each simulated operation waits before sending its callback.
		/// </summary>
		private	float			tPurchasePH	= 2f;
        public PHPurchases() : base() { }

        public override IEnumerator Init(string[] productIdentifiers)
        {
            CurrencyCode = "Jumpesetas";
			
			// Simulamos los precios y monedas
			yield return new WaitForSeconds( tPurchasePH );
			HYRoot.Instance.gameObject.transform.gameObject.SendMessage("InitializeCallback", "1");
        }

        public override IEnumerator UpdateProducts(string[] productId)
        {
            CurrencyCode = "Jumpesetas";
			
			// Simulamos los precios y monedas
			yield return new WaitForSeconds( tPurchasePH );
			HYRoot.Instance.gameObject.transform.gameObject.SendMessage("InitializeCallback", "1");
        }

        public override string GetPrices(string productId)
        {
            // Returns the same JSON for every productId, giving Price 299.00 and PriceWithFormat
            // 299pts.
            return "{\"Price\":\"299.00\", \"PriceWithFormat\":\"299pts\"}";
        }

        public override void ConsumePurchase(string productId)
        {          
        }

        public override IEnumerator Buy(string productId)
        {
			yield return new WaitForSeconds( tPurchasePH );
            var data = new Hashtable();
            data.Add("osId", "3");
            var json = Json.jsonEncode(data);
            HYRoot.Instance.gameObject.transform.gameObject.SendMessage("BuyCompleteCallback", json);
        }

        public override IEnumerator RestorePurchases()
        {			
			// Waiting for PH
			yield return new WaitForSeconds( tPurchasePH );
			foreach (var purchase in restoredPurchases)
			{
				HYRoot.Instance.gameObject.SendMessage("RestorePurchasesCallback", purchase);
			}
			HYRoot.Instance.gameObject.transform.gameObject.SendMessage("RestorePurchasesCompleteCallback", "1");
        }

        public override IEnumerator RestorePurchasesWithCallback(string callbackName)
        {
			// Waiting for PH
			yield return new WaitForSeconds( tPurchasePH );
			foreach (var purchase in restoredPurchases)
			{
				HYRoot.Instance.gameObject.SendMessage(callbackName, purchase);
			}
			// The completion goes to the same callbackName as the per-purchase messages, with "1"
			// as its argument.
			HYRoot.Instance.gameObject.transform.gameObject.SendMessage(callbackName, "1");
        }

        public override void GetCurrencyCode()
        {
        }

        public override string[] GetPuchasesIds(string[] games)
        {
            // Builds two ids per game: the lowercased name, then the lowercased name plus
            // SUF_FREE_PURCHASE. For example, ["Foo","Bar"] gives foo, foo+suffix, bar,
            // bar+suffix. A null games array throws at Length.
            string[] productIds = new string[games.Length * 2];
            for (var i = 0; i < games.Length; i++)
            {
                productIds[2 * i] = games[i].ToLower();
                productIds[(2 * i) + 1] = games[i].ToLower() +
                                          SynoRo.PurchasesManager.SUF_FREE_PURCHASE;
            }
            return productIds;
        }

        public override void RemoveObserver()
        {
        }

		
        public override void Reset()
        {
        }
    }
}
