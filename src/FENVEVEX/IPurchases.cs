using System.Collections;
using UnityEngine;



namespace FENVEVEX
{
    /// <summary>
    /// Base type for in-app purchases; results come back through HYRoot.purchasesEvents.
    /// </summary>
    public abstract class IPurchases
    {
        private bool init;
        //Process to buy a product

		public abstract IEnumerator Init(string[] productIdentifiers);
		public abstract IEnumerator UpdateProducts(string[] productId);
		public abstract string GetPrices(string productId);
		public abstract IEnumerator Buy(string productId);
		public abstract IEnumerator RestorePurchases();
		public abstract IEnumerator RestorePurchasesWithCallback(string callback);
		public abstract void GetCurrencyCode();
		public abstract void ConsumePurchase(string productId);
		public abstract string[] GetPuchasesIds(string[] games);
		public abstract void RemoveObserver();
		public abstract void Reset();

		private string currencyCode = string.Empty;

		private bool retry = true;

		/// <summary>
		/// Gets a value indicating whether this instance is initialize.
		/// </summary>
		/// <value><c>true</c> if this instance is initialize; otherwise, <c>false</c>.</value>
		public bool IsInit { get { return init; } set { init = value; } }
		/// <summary>
		/// Starts as true and is only changed by callers.
		/// </summary>
		public bool RetryInit { get { return retry; } set { retry = value; } }
        public string CurrencyCode { get{ return currencyCode; } set {currencyCode= value; } }
    }
}
