/*
 * Manages the single premium in-app purchase through a platform purchases object and its
 * asynchronous callbacks. StaticInit must run first: it fetches the purchases object and routes
 * the store events to the private handlers below. SetUp then initializes the store, caches prices
 * and marks the manager ready. The public coroutines set waitingCallback, start a store operation
 * and poll each frame until a handler clears it. Results come back through shared static fields
 * (purchaseComplete, purchaseErrCode, resultPurchases, hasAtLeastOnePurchase), and BuyPremium
 * chains setup, game restore, purchase, backend validation and premium conversion.
 */
using FENVEVEX;

namespace SynoRo
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public static class PurchasesManager
    {
        /// <summary>
        /// When backend validation fails with this status, BuyPremiumIAP keeps the store purchase
        /// as complete even when validation is forced.
        /// </summary>
        private const int PURCHASE_ALREADY_DONE = -600;
        /// <summary>
        /// The only product id that is registered, priced and bought; the restore handler also
        /// compares restored ids against it.
        /// </summary>
        private const string PREMIUM_IAP_NAME = "unlock";
        
        private static IPurchases purchases;
        private static string[] productIdentifiers;
        public static string SUF_FREE_PURCHASE = "_free";
        /// <summary>
        /// Raw JSON from BuyComplete, decoded by BuyPremiumIAP and sent to the backend for
        /// validation.
        /// </summary>
        private static string resultPurchases;
        /// <summary>
        /// Seconds SetUp waits after each Init attempt before checking IsInit again.
        /// </summary>
        private static float tCheckPurchases = 10f;
        /// <summary>
        /// Handshake between coroutines and callbacks: set true before a store call, cleared by
        /// whichever handler answers, polled every frame meanwhile.
        /// </summary>
        private static bool waitingCallback = false;
        /// <summary>
        /// Written by BuyComplete/BuyFailed and possibly reset by BuyPremiumIAP after validation;
        /// BuyPremium reads the final value.
        /// </summary>
        public static bool purchaseComplete = false;
        private static bool initializeComplete = false;
        /// <summary>
        /// Store error from BuyFailed, or 0 when the failure text is not an integer; BuyPremium
        /// treats 7 as already owned.
        /// </summary>
        public static int purchaseErrCode = 0;
        private static bool hasAtLeastOnePurchase = false;
        /// <summary>
        /// Price cache rebuilt by UpdatePrices; the lookups fall back to defaults for ids not
        /// present, such as before SetUp has run.
        /// </summary>
        private static List<PurchaseData> IAPList = new List<PurchaseData>();

        /// <summary>
        /// purchases stays null until this runs, so it must be called before any other member.
        /// </summary>
        public static void StaticInit()
        {
            purchases = UtilFactory.GetPurchases();

            HYRoot.purchasesEvents.InitializeCallback.AddListener(Initialize);
            HYRoot.purchasesEvents.BuyCompleteCallback.AddListener(BuyComplete);
            HYRoot.purchasesEvents.BuyFailedCallback.AddListener(BuyFailed);
            // The method group binds to the private RestorePurchases(string) handler, not the
            // public coroutine of the same name.
            HYRoot.purchasesEvents.RestorePurchasesCallback.AddListener(RestorePurchases);
            HYRoot.purchasesEvents.RestorePurchasesCompleteCallback.AddListener(RestorePurchasesComplete);
            HYRoot.purchasesEvents.RestoreGamesComplete.AddListener(RestoreGamesComplete);
        }

        public static bool IsInitialize
        {
            get { return initializeComplete; }
        }

        /// <summary>
        /// Clearing both flags makes the next SetUp, BuyPremium or restore run Init again and
        /// refetch prices.
        /// </summary>
        public static void DeleteCurrentPrices()
        {
            initializeComplete = false;
            purchases.IsInit = false;
            purchases.Reset();
        }

        /// <summary>
        /// Init is started, then SetUp waits tCheckPurchases before reading IsInit, which the
        /// Initialize callback sets. Even an immediate success therefore takes 10 seconds. A slow
        /// callback can cause Init to be started again. initializeComplete is set last, so
        /// IsInitialize is true only once prices and the UI price string exist.
        /// </summary>
        public static IEnumerator SetUp()
        {
			productIdentifiers = new string[] {	PREMIUM_IAP_NAME };

            while (!purchases.IsInit)
            {
                HYRoot.StartCo(purchases.Init(productIdentifiers));
                yield return new WaitForSeconds(tCheckPurchases);
            }

            UpdatePrices();
            purchases.GetCurrencyCode();

            UIEvents.ConfigurationEvents.PremiumPriceString.Invoke(GetPremiumIAPPriceWithFormat());
            initializeComplete = true;
        }

        /// <summary>
        /// Rebuilds the cache with one entry for the premium product from the JSON returned by
        /// GetPrices. A missing or empty "Price" gives 0 and a missing "PriceWithFormat" gives an
        /// empty string; a Price of "4.99" becomes 4.99f.
        /// </summary>
        private static void UpdatePrices()
        {
            IAPList.Clear();

            string json;
            Hashtable hash;
            PurchaseData iap = new PurchaseData(PREMIUM_IAP_NAME);

            // Premium
            json = purchases.GetPrices(iap.purchaseId);
            hash = Json.jsonDecode(json) as Hashtable;

            iap.Price = hash["Price"] != null && !string.IsNullOrEmpty((string) hash["Price"]) ? float.Parse((string) hash["Price"]) : 0f;
            iap.PriceWithFormat = hash["PriceWithFormat"] != null && !string.IsNullOrEmpty((string) hash["PriceWithFormat"]) ? (string) hash["PriceWithFormat"] : string.Empty;

            IAPList.Add(iap);
        }
        
        /// <summary>
        /// Buys the premium product and validates it on the backend, leaving the outcome in
        /// purchaseComplete. The price is read from the cache before buying (0 if uncached). After
        /// BuyComplete, the decoded receipt is extended with price, currency, user and device ids
        /// and event data, then posted to "getpurchasevalidation". A failed validation undoes the
        /// purchase only when forceValidation is on and the status is not PURCHASE_ALREADY_DONE.
        /// </summary>
        private static IEnumerator BuyPremiumIAP(string gameID)
        {
            string productId = PREMIUM_IAP_NAME;
            float price = GetPurchasePrice(productId);
            
            waitingCallback = true;
            // The Buy coroutine can finish before the store answers, so the loop below waits for
            // BuyComplete or BuyFailed.
            yield return HYRoot.StartCo(purchases.Buy(productId));

            while (waitingCallback)
            {
                yield return null;
            }

            if (purchaseComplete)
            {
                // Validación en el back de Amazon
                HYAsyncResult resultBE = new HYAsyncResult();
                Hashtable hash = Json.jsonDecode(resultPurchases) as Hashtable;
                hash.Add("price", price);
                hash.Add("currencyCode", purchases.CurrencyCode);
                
                string playerID = SynoRoRoot.PlayerID;
                // UserId is sent empty when the player id is just the device identifier, so only a
                // distinct account id reaches the backend.
                hash["UserId"] = playerID.Equals(SystemInfo.deviceUniqueIdentifier) ? string.Empty : playerID;
                hash["DeviceId"] = SystemInfo.deviceUniqueIdentifier;

                // Envío los PlayClipsData dentro del callback para acelerar el tiempo de verificación.
                hash["PlayClipsData"] = Json.jsonDecode(HYRoot.AppInfo.GetPlayClipEventData(PlayClipsManager.PlayClipsWrapper.GetChannelName(gameID), "GameUnlock", purchases.CurrencyCode, float.Parse(PlayClipsManager.PlayClipsWrapper.GetPlayClipsVersion()))) as Hashtable;
                
                yield return HYRoot.StartCo(HYAmazonBackEnd.CallMethod("getpurchasevalidation", hash, resultBE));
                // Runs after validation whatever its result.
                OmniataEvents.TrackChapter(gameID);
                
                if (resultBE.Success)
                {
                    // Revenue is tracked only when the backend accepted the purchase.
                    Analytics.TrackRevenue((decimal)price, purchases.CurrencyCode);
                }
                else if (resultBE.Status != PURCHASE_ALREADY_DONE && InfluencersDB.forceValidation)
                {
                    purchaseComplete = false;
                }
            }
        }

        /// <summary>
        /// User-facing restore: runs SetUp if online and not yet ready, then waits for
        /// RestorePurchasesComplete, which shows its own result message. Otherwise it shows a
        /// failure whose body depends on reachability: offline gives _NO_CONNECTION, online but
        /// uninitialized gives _NO_ITUNES.
        /// </summary>
        public static IEnumerator RestorePurchases()
        {
            UIActions.ShowSpinner(true);

            if ((Application.internetReachability != NetworkReachability.NotReachable) && (!IsInitialize))
			{
				yield return HYRoot.StartCo(SetUp());
			}

            // Reachability is checked again because SetUp can take many seconds.
            if ((Application.internetReachability != NetworkReachability.NotReachable) && (IsInitialize))
			{
                waitingCallback = true;
                yield return HYRoot.StartCo(purchases.RestorePurchases());
				
                while (waitingCallback)
			    {
				    yield return null;
			    }

                // Actualizo los estados de las building blocks para los casos de vuelta a jugar.
                UIEvents.DiscoveryEvents.Reload.Invoke();
			}
			else
			{
                string title = Localization.GetString("_IAP_TITLE_FAIL");
                string body;
                
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    body = Localization.GetString("_NO_CONNECTION");
                }
                else
                {
                    body = Localization.GetString("_NO_ITUNES");
                }
                
                string buttonLabel = Localization.GetString("_IAP_BUTTON_FAIL");
                
                HYRoot.MessageBox.Show(title, body, buttonLabel);
			}

            UIActions.ShowSpinner(false);
        }

        /// <summary>
        /// Variant used by BuyPremium: naming "RestoreGamesCompleteCallback" routes completion to
        /// RestoreGamesComplete, which updates state without a message box. IsInitialize is not
        /// rechecked after SetUp.
        /// </summary>
        public static IEnumerator RestoreGames()
        {
            UIActions.ShowSpinner(true);

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (!IsInitialize)
                {
                    yield return HYRoot.StartCo(SetUp());
                }

                waitingCallback = true;
                yield return HYRoot.StartCo(purchases.RestorePurchasesWithCallback("RestoreGamesCompleteCallback"));

                while (waitingCallback)
			    {
				    yield return null;
			    }

                // Actualizo los estados de las building blocks para los casos de vuelta a jugar.
                UIEvents.DiscoveryEvents.Reload.Invoke();
            }
            else
            {
                string title = Localization.GetString("_IAP_TITLE_FAIL");
                string body = Localization.GetString("_NO_CONNECTION");
                string buttonLabel = Localization.GetString("_IAP_BUTTON_FAIL");
                
                HYRoot.MessageBox.Show(title, body, buttonLabel);
            }
            
            UIActions.ShowSpinner(false);
        }

        public static IPurchases GetPurchases
        {
            get { return purchases; }
        }

        /// <summary>
        /// Linear search returning the first matching entry's price, or 0 when the id is not
        /// cached.
        /// </summary>
        public static float GetPurchasePrice(string purchaseId)
        {
            float price = 0;

            for (int i = 0; i < IAPList.Count; i++)
            {
                if (IAPList[i].purchaseId.Equals(purchaseId))
                {
                    price = IAPList[i].Price;
                    break;
                }
            }

            return price;
        }

        /// <summary>
        /// Returns "$$$" when the id is not cached, or an empty string when prices were fetched
        /// without a formatted value.
        /// </summary>
        public static string GetPurchasePriceWithFormat(string purchaseId)
        {
            string price = "$$$";

            for (int i = 0; i < IAPList.Count; i++)
            {
                if (IAPList[i].purchaseId.Equals(purchaseId))
                {
                    price = IAPList[i].PriceWithFormat;
                    break;
                }
            }

            return price;
        }

        public static float GetPremiumIAPPrice()
        {
            return GetPurchasePrice(PREMIUM_IAP_NAME);
        }

        public static string GetPremiumIAPPriceWithFormat()
        {
            return GetPurchasePriceWithFormat(PREMIUM_IAP_NAME);
        }

		// Callbacks purchases.

        // Get the initialize result boolean int
        private static void Initialize(string result)
        {
            // "1" means initialized and any other integer means not; non-numeric text makes
            // int.Parse throw. RetryInit is set in every case.
            purchases.IsInit = int.Parse(result) == 1 ? true : false;
            purchases.RetryInit = true;
        }

        // Get the full purchase information
        private static void BuyComplete(string result)
        {
            resultPurchases = result;
            purchaseComplete = true;
            waitingCallback = false;
        }

        private static void BuyFailed(string result)
        {
            // TryParse already writes 0 on failure; the explicit reset keeps that rule visible.
            if (!int.TryParse(result, out purchaseErrCode))
            {
                purchaseErrCode = 0;
            }
            purchaseComplete = false;
            waitingCallback = false;
        }

        // Get the full product ID purchases to know if there is any premium purchase done. 
        private static void RestorePurchases(string result)
        {
            // Called once per restored id. "unlock" or any id containing "free" only sets
            // hasAtLeastOnePurchase, while any other id also grants VIP.
            if (!result.Contains("free") && result != PREMIUM_IAP_NAME)
            {
				PersistentData.IsVip = true;
            }
            hasAtLeastOnePurchase = true;
        }

        // Get the result for restore games
        private static void RestoreGamesComplete(string result)
        {
			// Only "1" counts as a successful restore.
			bool ok = int.Parse(result) == 1 ? true : false;
            
			if (ok)
			{
				PersistentData.GamesRestored = true;

				// Si hay alguna purchase, me aseguro de marcarlas como premium.
                if (hasAtLeastOnePurchase)
                {
                    SynoRoRoot.ConvertToPremium();
                }
			}
			else
			{
				PersistentData.GamesRestored = false;
			}

            // Cleared last so the waiting coroutine resumes only after GamesRestored is updated.
            waitingCallback = false;
        }

        // Get the result for restore purchases
        private static void RestorePurchasesComplete(string result)
        {
            string title = string.Empty;
			string body = string.Empty;
			string buttonLabel = string.Empty;
            
			// Same rules as RestoreGamesComplete, plus a localized success or failure message.
			bool ok = int.Parse(result) == 1 ? true : false;
			
			if (ok)
			{
				PersistentData.GamesRestored = true;

				// Si hay alguna purchase, me aseguro de marcarlas como premium.
                if (hasAtLeastOnePurchase)
                {
                    SynoRoRoot.ConvertToPremium();
                }

				title = Localization.GetString("_RESTORE_TITLE_OK");
				body = Localization.GetString("_RESTORE_BODY_OK");
				buttonLabel = Localization.GetString("_RESTORE_BUTTON_OK");
			}
			else
			{
				title = Localization.GetString("_RESTORE_TITLE_FAIL");
				body = Localization.GetString("_RESTORE_BODY_FAIL");
				buttonLabel = Localization.GetString("_RESTORE_BUTTON_FAIL");
			}

			HYRoot.MessageBox.Show(title, body, buttonLabel);
            waitingCallback = false;
        }

        /// <summary>
        /// Restores games first so a product bought earlier is converted without a new charge, and
        /// buys only if the player is still not premium. A purchase counts when the store and
        /// validation succeed. Error 7 shows the restore-success message and converts anyway. Any
        /// other failure, no connection or an uninitialized store shows a failure message. The
        /// spinner covers the whole flow.
        /// </summary>
        public static IEnumerator BuyPremium(string gameID)
        {
            string title = string.Empty;
			string body = string.Empty;
			string buttonLabel = string.Empty;

            UIActions.ShowSpinner(true);
            
            if ((Application.internetReachability != NetworkReachability.NotReachable) && (!IsInitialize))
			{
				yield return HYRoot.StartCo(SetUp());
			}

            // Runs even when offline, in which case RestoreGames shows its no-connection message
            // and GamesRestored stays false.
            if (!PersistentData.GamesRestored)
            {
                yield return HYRoot.StartCo(RestoreGames());
            }
			
			if (!PersistentData.IsPremium)
			{
                // Muestro el flujo de compra silenciosa, que en caso de error se mostrará el mensaje
                // que corresponda según el valor de retorno del método BuyPremiumIAP.
                // A no ser que el error informado sea el código 7, que indica que ya lo tiene pagado
                // y solo debe ser restaurado.
				if ((PersistentData.GamesRestored) &&
					(Application.internetReachability != NetworkReachability.NotReachable) &&
					(IsInitialize))
				{
					// Afterwards purchaseComplete and purchaseErrCode describe this attempt.
					yield return HYRoot.StartCo(BuyPremiumIAP(gameID));

                    if (purchaseComplete)
					{
                        SynoRoRoot.ConvertToPremium();
					}
					else if (purchaseErrCode == 7)
					{
                        title = Localization.GetString("_RESTORE_TITLE_OK");
                        body = Localization.GetString("_RESTORE_BODY_OK");
                        buttonLabel = Localization.GetString("_RESTORE_BUTTON_OK");

                        HYRoot.MessageBox.Show(title, body, buttonLabel);

                        SynoRoRoot.ConvertToPremium();
					}
					else
					{
                        title = Localization.GetString("_IAP_TITLE_FAIL");
                        body = Localization.GetString("_IAP_BODY_FAIL");
                        buttonLabel = Localization.GetString("_IAP_BUTTON_FAIL");

                        HYRoot.MessageBox.Show(title, body, buttonLabel);
					}
				}
				else
				{
					title = Localization.GetString("_IAP_TITLE_FAIL");
					
					if (Application.internetReachability == NetworkReachability.NotReachable)
					{
						body = Localization.GetString("_NO_CONNECTION");
					}
					else
					{
						body = Localization.GetString("_NO_ITUNES");
					}

					buttonLabel = Localization.GetString("_IAP_BUTTON_FAIL");

					HYRoot.MessageBox.Show(title, body, buttonLabel);
				}
			}
			
			UIActions.ShowSpinner(false);
        }
        
        /// <summary>
        /// Removes the purchases object's observer; the event listeners added in StaticInit are not
        /// removed here.
        /// </summary>
        public static void Destroy()
        {
            purchases.RemoveObserver();
        }
    }

    /// <summary>
    /// Cache entry pairing a product id with its numeric and formatted price, which default to 0
    /// and empty until UpdatePrices fills them.
    /// </summary>
    public class PurchaseData
    {
        public string purchaseId;
        private float price;
        private string priceWithFormat;

        public PurchaseData(string pId)
        {
            purchaseId = pId;
            price = 0f;
            priceWithFormat = string.Empty;
        }

        public float Price
        {
            get { return price; }
            set { price = value; }
        }

        public string PriceWithFormat
        {
            get { return priceWithFormat; }
            set { priceWithFormat = value; }
        }
    }
}
