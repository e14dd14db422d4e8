// Services: ads, analytics, the game's backends (over the servers' stand-in) and online sync, support
// chat, rate prompt, share, leaderboard and push.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FENVEVEX;
using GooglePlayGames;
using omniata;
using SponsorPay;
using SynoRo.Example;
using SynoRo.Servers;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class ServicesTests : GameTest
	{
		BackendServer m_server;

		public ServicesTests()
		{
			// Statics that outlive a boot: the ads' state, the backends' count of calls under way, the coroutine locks of
			// runs stopped mid-way, and the errors logged.
			Log.ErrorList.Clear();
			foreach (string field in new[] { "videoReady", "interstitialReady", "lastTimeAdShowed" })
			{
				typeof(HYAds).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field == "lastTimeAdShowed" ? (object)0f : false);
			}
			typeof(HYBackEnd).GetField("waitingNum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
			typeof(HYAmazonBackEnd).GetField("waitingNum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
			((IDictionary)typeof(CoLock).GetField("locks", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		}

		public override void Dispose()
		{
			m_server?.Dispose();
		}

		// Starts the servers' stand-in on a free port and points the backend URLs at it through a downloaded AppConfig,
		// which the config prefers to the shipped one.
		BackendServer StartServers(string from = null, string to = null)
		{
			m_server = new BackendServer(0);
			string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "AppConfig.json"));
			config = config.Replace(":" + BackendServer.DefaultPort + "/", ":" + m_server.Port + "/");
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Configuration", "AppConfig" + Application.version), from == null ? config : config.Replace(from, to));
			return m_server;
		}

		// Boots and waits for the refused licence check's dialog, so that later dialogs are the newest.
		static void BootPastLicenceCheck(Action wireScene = null)
		{
			Boot(wireScene);
			Assert.True(Await(() => Player.Dialogs.Any(d => d.Title == "Update needed")));
		}

		static bool Await(Func<bool> cond)
		{
			return Player.RunUntil(cond, 600);
		}

		// Runs a coroutine on the game's root, as the game does, until it ends.
		static void Run(IEnumerator routine)
		{
			bool done = false;
			HYRoot.StartCo(Then(routine, () => done = true));
			Assert.True(Await(() => done));
		}

		static IEnumerator Then(IEnumerator routine, Action after)
		{
			yield return HYRoot.StartCo(routine);
			after();
		}

		// A game set up, as SynoRoRoot.SetupGame leaves it.
		static void SetGame(string gameId)
		{
			typeof(SynoRoRoot).GetProperty("GameID").SetValue(null, gameId);
		}

		static List<KeyValuePair<string, Dictionary<string, string>>> Tracked()
		{
			return HYRoot.Instance.GetComponent<OmniataComponent>().Tracked;
		}

		[Fact]
		public void AdsLoadAtStartAndAShownVideoClosesFinished()
		{
			Boot();
			Assert.Empty(Errors());

			SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			Assert.Same(HYRoot.Instance.transform, HYRoot.Instance.GetComponentInChildren<SponsorPayPluginMonoBehaviour>().transform.parent);
			Assert.Equal(new[] { "00000", SystemInfo.deviceUniqueIdentifier, "local-fyber-secret" }, new[] { fyber.AppId, fyber.UserId, fyber.SecurityToken });
			Player.RunFrames(2);
			Assert.True(HYAds.VideoReady && HYAds.InterstitialReady);

			Player.RunFrames(60);
			Run(HYAds.CoShowVideo());

			Assert.Equal(HYAds.ShowResult.Finished, HYAds.VideoResult);
			Assert.Equal(Time.realtimeSinceStartup, HYAds.LastTimeAdShowed);
			Assert.True(HYAds.LastTimeAdShowed > 1f);
		}

		[Fact]
		public void VideoResultsFollowTheCloseAndMissingContentIsAskedForAgain()
		{
			Boot();
			SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			Player.RunFrames(2);
			fyber.BrandEngageResult = "CLOSE_ABORTED";
			Run(HYAds.CoShowVideo());
			Assert.Equal(HYAds.ShowResult.Skipped, HYAds.VideoResult);

			fyber.OffersAvailable = false;
			Player.RunFrames(2);
			Assert.False(HYAds.VideoReady);
			float shown = HYAds.LastTimeAdShowed;
			Player.RunFrames(10);
			Run(HYAds.CoShowVideo());
			Assert.Equal(shown, HYAds.LastTimeAdShowed);

			fyber.OffersAvailable = true;
			Player.RunFrames(130);
			Assert.True(HYAds.VideoReady);
			fyber.BrandEngageResult = "ERROR";
			Run(HYAds.CoShowVideo());
			Assert.Equal(HYAds.ShowResult.Failed, HYAds.VideoResult);

			shown = HYAds.LastTimeAdShowed;
			Player.RunFrames(10);
			Run(HYAds.CoShowInterstitial());
			Assert.True(HYAds.LastTimeAdShowed > shown);
			Assert.False(HYAds.InterstitialReady);
			Player.RunFrames(130);
			Assert.True(HYAds.InterstitialReady);
		}

		[Fact]
		public void BackendCallsPostTheirParametersAndReadTheAnswer()
		{
			BackendServer server = StartServers();
			BootPastLicenceCheck();
			Hashtable player = new Hashtable { { "UserId", "" }, { "DeviceId", "D1" } };

			HYAsyncResult stored = new HYAsyncResult(), first = new HYAsyncResult(), mail = new HYAsyncResult();
			Run(HYAmazonBackEnd.CallMethod("setfirstpurchase", new Hashtable(player) { { "FirstPurchase", "GOLD" } }, stored));
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, first));
			Run(HYBackEnd.CallMethod("postMessageUser", new Hashtable { { "message", "Hello" } }, mail));

			Request get = server.LastCall("getfirstpurchase"), post = server.LastCall("postMessageUser");
			Assert.Equal(new[] { "POST", "/amazon/101/getfirstpurchase", "local-api-key", "application/json", "D1" }, new[] { get.HttpMethod, get.Path, get.Headers["x-api-key"], get.Headers["Content-Type"], (string)get.Parameters["DeviceId"] });
			Assert.Equal("/backend/100/postMessageUser", post.Path);
			Assert.False(post.Headers.ContainsKey("x-api-key"));
			Assert.True(stored.Success && first.Success && mail.Success);
			Assert.Equal(1, first.Status);
			Assert.Equal("GOLD", first.GetString("FirstPurchase"));
			Assert.Equal(get.Response, first.Text);
		}

		[Fact]
		public void BackendCallsGoOneAtATimeInTheOrderTheyStarted()
		{
			BackendServer server = StartServers();
			BootPastLicenceCheck();
			int before = server.Received.Count;
			Hashtable player = new Hashtable { { "DeviceId", "D1" } };
			HYAsyncResult first = new HYAsyncResult(), second = new HYAsyncResult();

			HYRoot.StartCo(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, first));
			HYRoot.StartCo(HYAmazonBackEnd.CallMethod("setfirstpurchase", new Hashtable(player) { { "FirstPurchase", "GOLD" } }, second));
			Thread.Sleep(300);
			Assert.Single(server.Received.Skip(before));
			Assert.True(HYAmazonBackEnd.HasPendingOperations);

			Assert.True(Await(() => !HYAmazonBackEnd.HasPendingOperations));
			Assert.Equal(new[] { "getfirstpurchase", "setfirstpurchase" }, server.Received.Skip(before).Select(r => r.Method));
			Assert.Equal(0, first.Status);
			Assert.True(second.Success);
		}

		[Fact]
		public void BackendErrorsComeBackInTheResultAndFreeTheQueue()
		{
			BackendServer server = StartServers();
			BootPastLicenceCheck();
			Hashtable player = new Hashtable { { "DeviceId", "D1" } };
			HYAsyncResult refused = new HYAsyncResult(), missing = new HYAsyncResult(), down = new HYAsyncResult(), offline = new HYAsyncResult(), back = new HYAsyncResult();

			Run(HYAmazonBackEnd.CallMethod("getpurchasevalidation", player, refused));
			Run(HYBackEnd.CallMethod("nosuchmethod", player, missing));
			server.Dispose();
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, down));
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, offline));
			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			m_server = new BackendServer(server.Port);
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, back));

			Assert.Equal(new object[] { false, -1, "Purchase not valid" }, new object[] { refused.Success, refused.Status, refused.Error });
			Assert.Equal(new object[] { false, -1, "404 Not Found" }, new object[] { missing.Success, missing.Status, missing.Error });
			Assert.Equal(new object[] { false, -1, "Cannot connect to destination host" }, new object[] { down.Success, down.Status, down.Error });
			Assert.Equal(new object[] { false, "NoNetwork", "NO Network" }, new object[] { offline.Success, offline.Error, offline.Text });
			Assert.True(back.Success);
			Assert.Contains("Backend Error: Purchase not valid", Log.ErrorList);
		}

		[Fact]
		public void OnlineUpdateSendsTheDeltasAndTakesTheServersTotals()
		{
			BackendServer server = StartServers();
			BootPastLicenceCheck();
			SetGame("G0001");
			PersistentData.AddCoins(50);
			PersistentData.AddEnemyKilled();
			PersistentData.UnlockItem("COAW1002");
			PersistentData.CurrentLevel = 3;

			Run(OnlineUpdate.UserUpdate());

			Request update = server.LastCall("userupdate");
			Assert.Equal("stand-in-player", (string)update.Parameters["UserId"]);
			Assert.Equal("{\"G0001\":50}", update.Parameters["Coins"].ToJsonString());
			Assert.Equal("[\"COAW1002\"]", update.Parameters["Items"].ToJsonString());
			Assert.Equal(1, (int)update.Parameters["EnemiesKilled"]);
			Assert.Equal(new object[] { 50, 1L, 3, true, 0 }, new object[] { PersistentData.Coins, PersistentData.EnemiesKilled, PersistentData.CurrentLevel, PersistentData.IsItemUnlocked("COAW1002"), ((Hashtable)PersistentData.GetOnlineData()["Coins"]).Count });

			PersistentData.AddCoins(20);
			Run(OnlineUpdate.UserUpdate());
			Assert.Equal("{\"G0001\":20}", server.LastCall("userupdate").Parameters["Coins"].ToJsonString());
			Assert.Equal(70, PersistentData.Coins);

			Run(OnlineUpdate.SetFirstPurchase("gold_pack_1"));
			Request purchase = server.LastCall("setfirstpurchase");
			Assert.Equal(new[] { "stand-in-player", SystemInfo.deviceUniqueIdentifier, "GOLD" }, new[] { "UserId", "DeviceId", "FirstPurchase" }.Select(k => (string)purchase.Parameters[k]));
		}

		[Fact]
		public void AnalyticsStartsOnTheRootAndTracksTheGamesEvents()
		{
			Boot();

			OmniataComponent omniata = HYRoot.Instance.GetComponent<OmniataComponent>();
			Assert.Equal(new[] { "local-omniata-key", SystemInfo.deviceUniqueIdentifier }, new[] { omniata.ApiKey, omniata.UserId });
			SetGame("G0001");
			SynoRoRoot.LastLevelPlayed = 3;
			PersistentData.CurrentLevel = 4;
			OmniataEvents.TrackChapter("G0002");
			OmniataEvents.TrackActivation("G0003");
			OmniataEvents.TrackLevel("Win", 12, 45.678f);
			OmniataEvents.TrackShopGame(2);
			OmniataEvents.TrackItem("UVAW1", "Vehicle", "Epic");
			Analytics.TrackRevenue(1.99m, "EUR");
			Player.Pause(true);
			Player.Pause(false);

			string[] events = Tracked().Select(e => e.Key + " " + string.Join(",", e.Value.Select(p => p.Key + "=" + p.Value))).ToArray();
			Assert.Equal(new[]
			{
				"Chapter_Purchase chapterId=G0002",
				"Chapter_Activation chapterId=G0003",
				"Level_Attempt chapterId=G0001,level=3,match_coins=12,progress=45.68,result=Win",
				"Shop_Game chapterId=G0001,max_level_played=4,num_prizes=2",
				"Item chapterId=G0001,type=Vehicle,rank=Epic,item_name=UVAW1,unique=False",
				"om_revenue total=1.99,currency_code=EUR",
				"om_load om_bundle_version=1.0",
			}, events.Where(e => !e.StartsWith("om_gcm_enable")).ToArray());
		}
	}
}
