// Store purchases, the licence check, the device's dialogs and device information, through the Android classes
// over the device stand-in. The store answers unpaid unless a test makes a product paid; the licence is always refused,
// so tests of the store start behind the check (the game stays on its outdated-version dialog meanwhile). The backend
// stand-in runs on a free port, which a downloaded AppConfig names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENVEVEX;
using SynoRo.Example;
using SynoRo.Servers;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class StoreTests : GameTest
	{
		readonly BackendServer m_server = new BackendServer(0);

		public StoreTests()
		{
			ResetStore();
			string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "AppConfig.json"));
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Configuration", "AppConfig" + Application.version),
				config.Replace(":" + BackendServer.DefaultPort + "/", ":" + m_server.Port + "/"));
		}

		public override void Dispose()
		{
			m_server.Dispose();
			ResetStore();
		}

		// The store's state outlives a boot; the game keeps it for the whole process.
		static void ResetStore()
		{
			foreach (string flag in new[] { "initializeComplete", "waitingCallback", "purchaseComplete", "hasAtLeastOnePurchase" })
			{
				SetStatic(typeof(PurchasesManager), flag, false);
			}
			SetStatic(typeof(PurchasesManager), "purchaseErrCode", 0);
			SetStatic(typeof(UIActions), "spinnerCounter", 0);
			HYRoot.purchasesEvents = new HYRoot.PurchasesEvents();
		}

		// Boots and waits for the refused licence check's dialog.
		static void BootToLicenceDialog()
		{
			Boot();
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
		}

		static bool Run(IEnumerator routine)
		{
			bool done = false;
			HYRoot.StartCo(Then(routine, () => done = true));
			return Player.RunUntil(() => done, 2000);
		}

		static IEnumerator Then(IEnumerator routine, Action end)
		{
			yield return HYRoot.StartCo(routine);
			end();
		}

		static T Events<T>(string field)
		{
			return Host.SerializedField<T>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), field);
		}

		static string[] DialogTexts()
		{
			return Player.Dialogs.Select(d => d.Title + ": " + d.Message).ToArray();
		}

		static List<string> Tracked()
		{
			return HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked.Select(t => t.Key).ToList();
		}

		static int SavedCoins(string gameID)
		{
			Hashtable coins = (Hashtable)((Hashtable)Json.jsonDecode(PersistentData.GetSaveGame()))["CoinsDelta"];
			return coins[gameID] == null ? 0 : Convert.ToInt32(coins[gameID]);
		}

		[Fact]
		public void StoreSetUpReadsThePriceAndCurrency()
		{
			BootToLicenceDialog();
			List<string> prices = new List<string>();
			Events<UIEvents.ConfigurationEvents>("configurationEvents").PremiumPriceStringEv.AddListener(prices.Add);
			Player.SetStorePrice("unlock", "4.99", "4,99 €");

			Assert.True(Run(PurchasesManager.SetUp()));

			Assert.True(PurchasesManager.IsInitialize);
			Assert.Equal(new[] { "4,99 €" }, prices);
			Assert.Equal(4.99f, PurchasesManager.GetPremiumIAPPrice());
			Assert.Equal("USD", PurchasesManager.GetPurchases.CurrencyCode);
			Assert.Empty(Errors());
		}

		[Fact]
		public void BuyingPremiumOnTheUnpaidStoreFailsAndThePlayerStaysFree()
		{
			BootToLicenceDialog();

			GameObject.Find("UIActions").GetComponent<UIActions>().BuyPremium();
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 1, 2000));

			Assert.True(PersistentData.GamesRestored);
			Assert.Equal("Purchase failed: The purchase could not be completed.", DialogTexts()[1]);
			Assert.False(PersistentData.IsPremium);
			Assert.False(PersistentData.IsGameUnlocked("F0001"));
			Assert.DoesNotContain("Chapter_Purchase", Tracked());
			Assert.Empty(Errors());
		}

		// A player who already restored buys on a store that answers paid: the backend refuses the purchase's validation,
		// which revokes it when validation is forced; without that every game unlocks and a VIP gets the coin gift in each.
		[Fact]
		public void PaidPurchaseIsRevokedByForcedValidationElseUnlocksEveryGameWithTheVipGift()
		{
			BootToLicenceDialog();
			PersistentData.GamesRestored = true;
			PersistentData.IsVip = true;
			Player.SetStorePurchase("unlock");
			InfluencersDB.forceValidation = true;

			Assert.True(Run(PurchasesManager.BuyPremium("F0001")));

			Request validation = m_server.LastCall("getpurchasevalidation");
			Hashtable sent = (Hashtable)Json.jsonDecode(validation.Body), playClips = (Hashtable)sent["PlayClipsData"];
			Assert.Equal("unlock|1.99|USD|" + SystemInfo.deviceUniqueIdentifier + "|GameUnlock|USD", string.Join("|", sent["productId"], Convert.ToString(sent["price"], System.Globalization.CultureInfo.InvariantCulture), sent["currencyCode"], sent["DeviceId"], playClips["pn"], playClips["pc"]));
			Assert.StartsWith("GPA.", (string)sent["orderId"]);
			Assert.False(PersistentData.IsPremium);
			Assert.Equal("Purchase failed: The purchase could not be completed.", DialogTexts().Last());
			Assert.Equal(new[] { "Chapter_Purchase" }, Tracked().Where(t => t != "om_gcm_enable" && t != "om_load"));

			InfluencersDB.forceValidation = false;
			Assert.True(Run(PurchasesManager.BuyPremium("F0001")));

			Assert.Equal(2, m_server.Received.Count(r => r.Method == "getpurchasevalidation"));
			Assert.True(PersistentData.IsPremium);
			Assert.Equal(2, Player.Dialogs.Count);
			Assert.True(PersistentData.IsGameUnlocked("F0001") && PersistentData.IsGameUnlocked("L0002"));
			Assert.Equal(30000, SavedCoins("F0001"));
			Assert.Equal(30000, SavedCoins("L0002"));
			Assert.DoesNotContain("om_revenue", Tracked());
			Assert.Empty(Errors());
		}

		// The restore before a buy asks the backend for the player's first purchase (made on any device): it counts as a
		// restored purchase, so the player becomes premium, a VIP with the coin gift, and nothing is bought.
		[Fact]
		public void BuyingPremiumFirstRestoresTheFirstPurchaseTheBackendKnows()
		{
			BootToLicenceDialog();
			Assert.True(Run(OnlineUpdate.SetFirstPurchase("vip_pack")));

			Assert.True(Run(PurchasesManager.BuyPremium("F0001")));

			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)m_server.LastCall("getfirstpurchase").Parameters["DeviceId"]);
			Assert.True(PersistentData.GamesRestored);
			Assert.True(PersistentData.IsPremium);
			Assert.True(PersistentData.IsVip);
			Assert.Equal(30000, SavedCoins("F0001"));
			Assert.Null(m_server.LastCall("getpurchasevalidation"));
			Assert.DoesNotContain("Chapter_Purchase", Tracked());
			Assert.Single(Player.Dialogs);
			Assert.Empty(Errors());
		}

		[Fact]
		public void RestoringWithoutNetworkSaysSoAndWithNetworkRestoresTheOwnedPremium()
		{
			BootToLicenceDialog();
			int reloads = 0;
			Events<UIEvents.DiscoveryEvents>("discoveryEvents").ReloadEv.AddListener(() => reloads++);
			UIActions actions = GameObject.Find("UIActions").GetComponent<UIActions>();
			Player.SetStorePurchase("unlock");
			Player.SetInternetReachability(NetworkReachability.NotReachable);

			actions.RestorePurchases();
			Player.RunFrames(5);

			Assert.Equal("Purchase failed: No internet connection", DialogTexts().Last());
			Assert.False(PersistentData.GamesRestored);
			Assert.Equal(0, reloads);

			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			actions.RestorePurchases();
			Assert.True(Player.RunUntil(() => reloads > 0, 2000));

			Assert.Equal("Purchases restored: Your purchases were restored.", DialogTexts().Last());
			Assert.NotNull(m_server.LastCall("getfirstpurchase"));
			Assert.True(PersistentData.GamesRestored);
			Assert.True(PersistentData.IsPremium);
			Assert.False(PersistentData.IsVip);
			Assert.True(PersistentData.IsGameUnlocked("L0002"));
			Assert.Equal(0, SavedCoins("L0002"));
			Assert.Empty(Errors());
		}

		IEnumerator ShowAndRead(string title, List<string> answers)
		{
			yield return HYRoot.StartCo(HYRoot.MessageBox.Show(title, "body", new[] { "Yes", "No" }));
			answers.Add(title + HYRoot.MessageBox.ButtonPressed);
		}

		// The licence check's dialog holds the queue: waiting dialogs show one at a time, each after the one before
		// is answered, and get the pressed button's index; a one-button dialog shows at once and waits for nothing.
		[Fact]
		public void WaitingDialogsQueueBehindEachOtherAndGetThePressedButton()
		{
			BootToLicenceDialog();
			List<string> answers = new List<string>();
			HYRoot.StartCo(ShowAndRead("First", answers));
			HYRoot.StartCo(ShowAndRead("Second", answers));
			HYRoot.MessageBox.Show("Notice", "at once", "OK");
			Player.RunFrames(3);

			Assert.Equal(new[] { "Update needed", "Notice" }, Player.Dialogs.Select(d => d.Title));
			Assert.Equal(new[] { "OK" }, Player.Dialogs[1].Buttons);
			Player.PressDialogButton(0);
			Player.PressDialogButton(0);
			Player.RunFrames(3);

			Assert.Equal("First", Player.Dialogs.Single().Title);
			Assert.Equal(new[] { "Yes", "No" }, Player.Dialogs[0].Buttons);
			Player.PressDialogButton(1);
			Player.RunFrames(3);

			Assert.Equal("Second", Player.Dialogs.Single().Title);
			Assert.Equal(new[] { "First1" }, answers);
			Player.PressDialogButton(0);
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));

			Assert.Equal(new[] { "First1", "Second0" }, answers);
			Assert.Equal("Update needed", Player.Dialogs.Single().Title);
			Assert.Empty(Errors());
		}

		[Fact]
		public void DeviceInformationComesFromTheDevice()
		{
			Player.SetDeviceFreeSpace(123456789L);
			Player.SetSystemLanguage(SystemLanguage.French);
			Boot();
			IAppInfo appInfo = HYRoot.AppInfo;

			Assert.Equal(123456789L, appInfo.DeviceFreeSpace());
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, appInfo.GetDeviceId());
			Assert.Equal("7.1.2", appInfo.GetOSVersion());
			Assert.Equal("French", appInfo.GetLocaleLanguage());
			Hashtable data = (Hashtable)Json.jsonDecode(appInfo.GetPlayClipEventData("synoro_android", "GameUnlock", "EUR", 1.5f));
			Assert.Equal("synoro_android|GameUnlock|EUR|US|US|Android|ANDROID|7.1.2|1.5|-1", string.Join("|", new[] { "ch", "pn", "pc", "co", "or", "os", "ppv", "osv", "av", "pp" }.Select(k => Convert.ToString(data[k], System.Globalization.CultureInfo.InvariantCulture))));
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, data["ui"]);
		}

		// Without network the check waits on the no-connection dialog, asking again after each press; once the device is
		// online the licence is refused, installer and signature fail, the safety check's attestation goes to the backend,
		// which finds it not valid, and the outdated-version dialog stays.
		[Fact]
		public void LicenceCheckWaitsForTheNetworkThenIsRefused()
		{
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			BootToLicenceDialog();

			Assert.Equal("No connection", Player.Dialogs.Single().Title);
			Player.PressDialogButton(0);
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
			Assert.Equal("No connection", Player.Dialogs.Single().Title);
			Assert.Empty(m_server.Received);

			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			Player.PressDialogButton(0);
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));

			Request safety = m_server.LastCall("safetynetvalidator");
			string[] jws = ((string)safety.Parameters["jws"]).Split('.');
			Assert.Equal(3, jws.Length);
			Assert.Contains("ctsProfileMatch", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(jws[1].Replace('-', '+').Replace('_', '/') + "==".Substring(0, (4 - jws[1].Length % 4) % 4))));
			Assert.Equal("", (string)safety.Parameters["signature"]);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)safety.Parameters["DeviceId"]);
			Assert.Equal("Update needed", Player.Dialogs.Single().Title);
			Assert.False(HYRoot.AppInfo.IsGenuine);
			Assert.Empty(Player.OpenedUrls);
			Assert.Empty(Errors());
		}
	}
}
