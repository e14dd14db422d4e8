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
		/// <summary>
		/// Holds the server that StartServers started, or the one a test started again on the same
		/// port, so that Dispose stops whichever is current.
		/// </summary>
		BackendServer m_server;

		public ServicesTests()
		{
			// Statics that outlive a boot: the ads' state, the backends' count of calls under way, the coroutine locks of
			// runs stopped mid-way, and the errors logged.
			SetStatic(typeof(HYAds), "videoReady", false);
			SetStatic(typeof(HYAds), "interstitialReady", false);
			SetStatic(typeof(HYAds), "lastTimeAdShowed", 0f);
			SetStatic(typeof(HYBackEnd), "waitingNum", 0);
			SetStatic(typeof(HYAmazonBackEnd), "waitingNum", 0);
			SetStatic(typeof(CoLock), "locks", new Dictionary<object, bool>());
			Log.ErrorList.Clear();
		}

		/// <summary>
		/// Stops the current server, if any, so its port is free for the next test; a test that
		/// never started one leaves m_server null.
		/// </summary>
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
			// Every URL in the shipped config of the form host:DefaultPort/ is rewritten to the
			// port this server actually got.
			config = config.Replace(":" + BackendServer.DefaultPort + "/", ":" + m_server.Port + "/");
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			// The file name is AppConfig followed by the version, with no extension. When from is
			// given, that text is swapped for to, as AnalyticsOffTracksNothing does with the
			// Analytics flag.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Configuration", "AppConfig" + Application.version), from == null ? config : config.Replace(from, to));
			return m_server;
		}

		// Boots a device whose save says the genuine check is done, as the tests of what lies behind it start.
		static void BootBehindTheLicenceCheck(Action wireScene = null)
		{
			// The save is written before Boot so that the game reads it at start. The support chat
			// test later finds IsGenuine: False in the message built from it.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "savegame"),
				Json.jsonEncode(new Hashtable { { "DeviceID", SystemInfo.deviceUniqueIdentifier }, { "GenuineCheck", false } }));
			Boot(wireScene);
		}

		static bool Await(Func<bool> cond)
		{
			// Runs the game through Player.RunUntil with a limit of 600 and returns its answer;
			// callers put the result inside Assert.True.
			return Player.RunUntil(cond, 600);
		}

		// Runs a coroutine on the game's root, as the game does, until it ends.
		static void Run(IEnumerator routine)
		{
			bool done = false;
			// Then wraps the routine so that done turns true only after the whole routine has
			// ended, not at its first yield.
			HYRoot.StartCo(Then(routine, () => done = true));
			Assert.True(Await(() => done));
		}

		static IEnumerator Then(IEnumerator routine, Action after)
		{
			// Yielding what StartCo returns makes this wrapper wait for the inner routine, so
			// after() runs last.
			yield return HYRoot.StartCo(routine);
			after();
		}

		// A game set up, as SynoRoRoot.SetupGame leaves it.
		static void SetGame(string gameId)
		{
			// Sets the static GameID through reflection with a null target. The tests then see
			// G0001 as the chapter key in coin deltas and analytics events.
			typeof(SynoRoRoot).GetProperty("GameID").SetValue(null, gameId);
		}

		static List<KeyValuePair<string, Dictionary<string, string>>> Tracked()
		{
			// The events tracked so far, in order: each is an event name with its parameters as
			// name/value pairs.
			return HYRoot.Instance.GetComponent<OmniataComponent>().Tracked;
		}

		[Fact]
		public void AdsLoadAtStartAndAShownVideoClosesFinished()
		{
			Boot();
			Assert.Empty(Errors());

			SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			// The plugin's object sits under the root.
			Assert.Same(HYRoot.Instance.transform, HYRoot.Instance.GetComponentInChildren<SponsorPayPluginMonoBehaviour>().transform.parent);
			// The plugin is set up with the app id, this device's identifier as the user and the
			// security token from the config.
			Assert.Equal(new[] { "00000", SystemInfo.deviceUniqueIdentifier, "local-fyber-secret" }, new[] { fyber.AppId, fyber.UserId, fyber.SecurityToken });
			// Two frames are enough for both the video and interstitial downloads started at boot
			// to report ready.
			Player.RunFrames(2);
			Assert.True(HYAds.VideoReady && HYAds.InterstitialReady);

			// Letting 60 frames pass first means the show time recorded afterwards is at least 1,
			// and it cannot be later than the current time.
			Player.RunFrames(60);
			Run(HYAds.CoShowVideo());

			Assert.Equal(HYAds.ShowResult.Finished, HYAds.VideoResult);
			Assert.InRange(HYAds.LastTimeAdShowed, 1f, Time.realtimeSinceStartup);
		}

		[Fact]
		public void VideoResultsFollowTheCloseAndMissingContentIsAskedForAgain()
		{
			Boot();
			SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			Player.RunFrames(2);
			// The result the plugin gives on close decides VideoResult: CLOSE_ABORTED gives
			// Skipped, ERROR gives Failed, and the plugin's unset result in the previous test
			// gives Finished.
			fyber.BrandEngageResult = "CLOSE_ABORTED";
			Run(HYAds.CoShowVideo());
			Assert.Equal(HYAds.ShowResult.Skipped, HYAds.VideoResult);

			// With no offers, the next download leaves VideoReady false. A show attempt then
			// leaves LastTimeAdShowed unchanged, so nothing was shown.
			fyber.OffersAvailable = false;
			Player.RunFrames(2);
			Assert.False(HYAds.VideoReady);
			float shown = HYAds.LastTimeAdShowed;
			Player.RunFrames(10);
			Run(HYAds.CoShowVideo());
			Assert.Equal(shown, HYAds.LastTimeAdShowed);

			// Once offers return, the ads module asks again by itself and is ready again within
			// 130 frames.
			fyber.OffersAvailable = true;
			Player.RunFrames(130);
			Assert.True(HYAds.VideoReady);
			fyber.BrandEngageResult = "ERROR";
			Run(HYAds.CoShowVideo());
			Assert.Equal(HYAds.ShowResult.Failed, HYAds.VideoResult);

			shown = HYAds.LastTimeAdShowed;
			Player.RunFrames(10);
			// Showing an interstitial stamps the show time and uses up the loaded one.
			// InterstitialReady comes back only after a new download, within 130 frames.
			Run(HYAds.CoShowInterstitial());
			Assert.True(HYAds.LastTimeAdShowed > shown);
			Assert.False(HYAds.InterstitialReady);
			Player.RunFrames(130);
			Assert.True(HYAds.InterstitialReady);
		}

		[Fact]
		public void ADownloadAskedAgainFromItsCallbackGetsItsOwnAnswer()
		{
			Boot();
			SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			Player.RunFrames(2);
			// Reads the private static ad network so its download calls can be made directly.
			HYAdsBase network = (HYAdsBase)typeof(HYAds).GetField("myAdNetwork", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			List<string> answers = new List<string>();
			fyber.OffersAvailable = fyber.InterstitialsAvailable = false;

			// Each callback makes content available and then starts a second download from inside
			// itself. The list shows that the inner request gets its own True answer and is
			// neither lost nor merged with the outer False.
			network.DownloadVideos(ok => { answers.Add("video " + ok); fyber.OffersAvailable = true; network.DownloadVideos(again => answers.Add("video again " + again)); });
			network.DownloadInterstitials(ok => { answers.Add("interstitial " + ok); fyber.InterstitialsAvailable = true; network.DownloadInterstitials(again => answers.Add("interstitial again " + again)); });
			Player.RunFrames(3);

			// Both first answers come before either repeated one, and all four arrive within three
			// frames.
			Assert.Equal(new[] { "video False", "interstitial False", "video again True", "interstitial again True" }, answers);
		}

		[Fact]
		public void BackendCallsPostTheirParametersAndReadTheAnswer()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			// An empty UserId with DeviceId D1. The set and get calls below share it, so the
			// server can match the stored purchase to the read.
			Hashtable player = new Hashtable { { "UserId", "" }, { "DeviceId", "D1" } };

			HYAsyncResult stored = new HYAsyncResult(), first = new HYAsyncResult(), mail = new HYAsyncResult();
			// Storing GOLD first is why the later get finds it and reports status 1. The next test
			// reads before storing and gets 0.
			Run(HYAmazonBackEnd.CallMethod("setfirstpurchase", new Hashtable(player) { { "FirstPurchase", "GOLD" } }, stored));
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, first));
			Run(HYBackEnd.CallMethod("postMessageUser", new Hashtable { { "message", "Hello" } }, mail));

			Request get = server.LastCall("getfirstpurchase"), post = server.LastCall("postMessageUser");
			// HYAmazonBackEnd posts JSON to /amazon/101/<method> with the API key header, while
			// HYBackEnd posts to /backend/100/<method> without it.
			Assert.Equal(new[] { "POST", "/amazon/101/getfirstpurchase", "local-api-key", "application/json", "D1" }, new[] { get.HttpMethod, get.Path, get.Headers["x-api-key"], get.Headers["Content-Type"], (string)get.Parameters["DeviceId"] });
			Assert.Equal("/backend/100/postMessageUser", post.Path);
			Assert.False(post.Headers.ContainsKey("x-api-key"));
			Assert.True(stored.Success && first.Success && mail.Success);
			Assert.Equal(1, first.Status);
			Assert.Equal("GOLD", first.GetString("FirstPurchase"));
			// Text carries the raw response body, and GetString reads the FirstPurchase field out
			// of it.
			Assert.Equal(get.Response, first.Text);
		}

		[Fact]
		public void BackendCallsGoOneAtATimeInTheOrderTheyStarted()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			int before = server.Received.Count;
			Hashtable player = new Hashtable { { "DeviceId", "D1" } };
			HYAsyncResult first = new HYAsyncResult(), second = new HYAsyncResult();

			// Both calls are started without waiting between them.
			HYRoot.StartCo(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, first));
			HYRoot.StartCo(HYAmazonBackEnd.CallMethod("setfirstpurchase", new Hashtable(player) { { "FirstPurchase", "GOLD" } }, second));
			// No frames run during the sleep, yet only the first request has reached the server.
			// The second is held while HasPendingOperations stays true.
			Thread.Sleep(300);
			Assert.Single(server.Received.Skip(before));
			Assert.True(HYAmazonBackEnd.HasPendingOperations);

			Assert.True(Await(() => !HYAmazonBackEnd.HasPendingOperations));
			Assert.Equal(new[] { "getfirstpurchase", "setfirstpurchase" }, server.Received.Skip(before).Select(r => r.Method));
			// The get ran before the set stored anything, so its status is 0, not 1 as in the
			// previous test.
			Assert.Equal(0, first.Status);
			Assert.True(second.Success);
		}

		[Fact]
		public void BackendErrorsComeBackInTheResultAndFreeTheQueue()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			Hashtable player = new Hashtable { { "DeviceId", "D1" } };
			HYAsyncResult refused = new HYAsyncResult(), missing = new HYAsyncResult(), down = new HYAsyncResult(), offline = new HYAsyncResult(), back = new HYAsyncResult();

			// Five failures in turn: a refusal the backend reports, an unknown method, a stopped
			// server, no network, and then a restarted server.
			Run(HYAmazonBackEnd.CallMethod("getpurchasevalidation", player, refused));
			Run(HYBackEnd.CallMethod("nosuchmethod", player, missing));
			server.Dispose();
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, down));
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			// With the device set unreachable, the result carries Error NoNetwork and Text NO
			// Network instead of an HTTP error.
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, offline));
			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			// m_server is replaced so Dispose stops the new server. Back succeeding after the
			// failures shows that the failed calls did not leave the call queue blocked.
			m_server = new BackendServer(server.Port);
			Run(HYAmazonBackEnd.CallMethod("getfirstpurchase", player, back));

			Assert.Equal(new object[] { false, -1, "Purchase not valid" }, new object[] { refused.Success, refused.Status, refused.Error });
			Assert.Equal(new object[] { false, -1, "404 Not Found" }, new object[] { missing.Success, missing.Status, missing.Error });
			Assert.Equal(new object[] { false, -1, "Cannot connect to destination host" }, new object[] { down.Success, down.Status, down.Error });
			Assert.Equal(new object[] { false, "NoNetwork", "NO Network" }, new object[] { offline.Success, offline.Error, offline.Text });
			Assert.True(back.Success);
			// A refusal from the backend is also logged with the Backend Error prefix.
			Assert.Contains("Backend Error: Purchase not valid", Log.ErrorList);
		}

		[Fact]
		public void OnlineUpdateSendsTheDeltasAndTakesTheServersTotals()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			// Coin deltas are keyed by the game ID set here.
			SetGame("G0001");
			PersistentData.AddCoins(50);
			PersistentData.AddEnemyKilled();
			PersistentData.UnlockItem("COAW1002");
			PersistentData.CurrentLevel = 3;

			Run(OnlineUpdate.UserUpdate());

			Request update = server.LastCall("userupdate");
			// UserId is the player id that sign-in gave, the same value SynoRoRoot.PlayerID holds
			// in the leaderboard test.
			Assert.Equal("stand-in-player", (string)update.Parameters["UserId"]);
			Assert.Equal("{\"G0001\":50}", update.Parameters["Coins"].ToJsonString());
			Assert.Equal("[\"COAW1002\"]", update.Parameters["Items"].ToJsonString());
			Assert.Equal(1, (int)update.Parameters["EnemiesKilled"]);
			// After the update the local totals stand at 50 coins, 1 kill, level 3 and the item
			// unlocked, and the pending coin deltas are emptied.
			Assert.Equal(new object[] { 50, 1L, 3, true, 0 }, new object[] { PersistentData.Coins, PersistentData.EnemiesKilled, PersistentData.CurrentLevel, PersistentData.IsItemUnlocked("COAW1002"), ((Hashtable)PersistentData.GetOnlineData()["Coins"]).Count });

			PersistentData.AddCoins(20);
			Run(OnlineUpdate.UserUpdate());
			// Only the new 20 is sent, not the 70 total. The local total becomes 50 + 20 = 70.
			Assert.Equal("{\"G0001\":20}", server.LastCall("userupdate").Parameters["Coins"].ToJsonString());
			Assert.Equal(70, PersistentData.Coins);

			Run(OnlineUpdate.SetFirstPurchase("gold_pack_1"));
			Request purchase = server.LastCall("setfirstpurchase");
			// The pack id gold_pack_1 is sent as FirstPurchase GOLD, together with the player and
			// device ids.
			Assert.Equal(new[] { "stand-in-player", SystemInfo.deviceUniqueIdentifier, "GOLD" }, new[] { "UserId", "DeviceId", "FirstPurchase" }.Select(k => (string)purchase.Parameters[k]));
		}

		[Fact]
		public void OnlineUpdateKeepsTheDeltasWhenItFailsAndRunsOneAtATime()
		{
			Player.SetSignInSucceeds(false);
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			SetGame("G0001");
			PersistentData.AddCoins(50);
			// With the server stopped, the update fails and the 50-coin delta must stay pending.
			server.Dispose();

			Run(OnlineUpdate.UserUpdate());
			Assert.Equal(50, Convert.ToInt32(((Hashtable)PersistentData.GetOnlineData()["Coins"])["G0001"]));

			m_server = new BackendServer(server.Port);
			// One update is started in the background while another runs. Only one userupdate
			// reaches the server and the coins stay at 50, not 100.
			HYRoot.StartCo(OnlineUpdate.UserUpdate());
			Run(OnlineUpdate.UserUpdate());
			Assert.True(Await(() => ((Hashtable)PersistentData.GetOnlineData()["Coins"]).Count == 0));
			Request update = m_server.Received.Single(r => r.Method == "userupdate");
			// With sign-in failed, UserId falls back to the device identifier.
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)update.Parameters["UserId"]);
			Assert.Equal(50, PersistentData.Coins);

			Run(OnlineUpdate.SetFirstPurchase("gold"));
			// In this same signed-out state, the first-purchase call sends an empty UserId.
			Assert.Equal("", (string)m_server.LastCall("setfirstpurchase").Parameters["UserId"]);
		}

		[Fact]
		public void SupportChatSendsTheMessageWithTheDeviceAndSaveData()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			SynoRoChat chat = new GameObject("Chat").AddComponent<SynoRoChat>();
			int sent = 0;
			// The event is created here because the component is added in code, not set up in the
			// inspector.
			chat.messageSent = new UnityEngine.Events.UnityEvent();
			chat.messageSent.AddListener(() => sent++);
			chat.Name = "Ann";
			chat.Email = "ann@example.com";
			chat.Message = "The game stops";

			chat.SendMail();

			Assert.True(Await(() => Player.Dialogs.Count > 0));
			Assert.Equal(new[] { "Message sent", "Thank you! Your message reached our support team.", "OK" }, new[] { Player.Dialogs[0].Title, Player.Dialogs[0].Message, Player.Dialogs[0].Buttons[0] });
			Assert.Equal(1, sent);
			Request mail = server.LastCall("postMessageUser");
			Assert.Equal(new[] { "Ann", "ann@example.com" }, new[] { (string)mail.Parameters["userName"], (string)mail.Parameters["email"] });
			// The body is the user's text followed by lines for DeviceId, IsGenuine and SaveGame,
			// each ending with a newline.
			string message = (string)mail.Parameters["message"];
			Assert.StartsWith("The game stops\n", message);
			Assert.Contains("DeviceId: " + SystemInfo.deviceUniqueIdentifier + "\n", message);
			Assert.Contains("IsGenuine: False\n", message);
			Assert.Contains("SaveGame:" + PersistentData.GetSaveGame() + "\n", message);
		}

		[Fact]
		public void SupportChatRefusesAnEmptyMessageAndTellsOfAFailedSend()
		{
			BackendServer server = StartServers();
			BootBehindTheLicenceCheck();
			SynoRoChat chat = new GameObject("Chat").AddComponent<SynoRoChat>();
			int sent = 0;
			chat.messageSent = new UnityEngine.Events.UnityEvent();
			chat.messageSent.AddListener(() => sent++);

			// The first send happens with Message never set and the second with it empty. Both
			// show the write-a-message dialog and post nothing.
			chat.SendMail();
			chat.Message = "";
			chat.SendMail();
			Player.RunFrames(5);
			// The server is stopped before the third send, so that send fails with the Message not
			// sent dialog and messageSent is never raised.
			server.Dispose();
			chat.Message = "Hello";
			chat.SendMail();

			Assert.True(Await(() => Player.Dialogs.Count == 3));
			Assert.Equal(new[] { "Please write a message first.", "Please write a message first.", "Your message could not be sent. Please try again later." }, Player.Dialogs.Select(d => d.Message));
			Assert.Equal("Message not sent", Player.Dialogs[2].Title);
			Assert.DoesNotContain(server.Received, r => r.Method == "postMessageUser");
			Assert.Equal(0, sent);
		}

		[Fact]
		public void AnalyticsStartsOnTheRootAndTracksTheGamesEvents()
		{
			Boot();

			OmniataComponent omniata = HYRoot.Instance.GetComponent<OmniataComponent>();
			// The analytics component takes its key from the config and the device identifier as
			// its user.
			Assert.Equal(new[] { "local-omniata-key", SystemInfo.deviceUniqueIdentifier }, new[] { omniata.ApiKey, omniata.UserId });
			SetGame("G0001");
			// LastLevelPlayed becomes level in Level_Attempt, and CurrentLevel becomes
			// max_level_played in Shop_Game.
			SynoRoRoot.LastLevelPlayed = 3;
			PersistentData.CurrentLevel = 4;
			// TrackChapter and TrackActivation use the id passed to them, while the other events
			// take chapterId from GameID G0001.
			OmniataEvents.TrackChapter("G0002");
			OmniataEvents.TrackActivation("G0003");
			OmniataEvents.TrackLevel("Win", 12, 45.678f);
			OmniataEvents.TrackShopGame(2);
			OmniataEvents.TrackItem("UVAW1", "Vehicle", "Epic");
			Analytics.TrackRevenue(1.99m, "EUR");
			// Pausing and resuming tracks a second om_load.
			Player.Pause(true);
			Player.Pause(false);

			// Each event is flattened to its name followed by name=value pairs. The progress
			// 45.678 appears as 45.68.
			string[] events = Tracked().Select(e => e.Key + " " + string.Join(",", e.Value.Select(p => p.Key + "=" + p.Value))).ToArray();
			Assert.Equal(new[]
			{
				"om_load om_bundle_version=1.0",
				"Chapter_Purchase chapterId=G0002",
				"Chapter_Activation chapterId=G0003",
				"Level_Attempt chapterId=G0001,level=3,match_coins=12,progress=45.68,result=Win",
				"Shop_Game chapterId=G0001,max_level_played=4,num_prizes=2",
				"Item chapterId=G0001,type=Vehicle,rank=Epic,item_name=UVAW1,unique=False",
				"om_revenue total=1.99,currency_code=EUR",
				"om_load om_bundle_version=1.0",
			}, events.Where(e => !e.StartsWith("om_gcm_enable")).ToArray());
		}

		[Fact]
		public void ButtonsAnalyticsKeepsToTenParametersAnEvent()
		{
			Boot();
			// Play gets two impressions and Shop, Back and Rank one each. The single click below
			// goes to Play.
			foreach (string button in new[] { "Play", "Shop", "Play", "Back", "Rank" })
			{
				Analytics.AddButtonImpression(button);
			}
			Analytics.AddButtonClick("Play");

			// TrackOmUser sends the counted buttons.
			Analytics.TrackOmUser("1.0");

			string[] events = Tracked().Where(e => e.Key == "ButtonsAnalytics").Select(e => string.Join(",", e.Value.Select(p => p.Key + "=" + p.Value))).ToArray();
			// Four buttons at three parameters each make 12, which is more than ten. So three
			// buttons (9 parameters) go in the first event and Rank starts a second one. Buttons
			// keep first-seen order, and numbering restarts at 1 in each event.
			Assert.Equal(new[]
			{
				"ButtonName1=Play,ButtonClicks1=1,ButtonImpressions1=2,ButtonName2=Shop,ButtonClicks2=0,ButtonImpressions2=1,ButtonName3=Back,ButtonClicks3=0,ButtonImpressions3=1",
				"ButtonName1=Rank,ButtonClicks1=0,ButtonImpressions1=1",
			}, events);
		}

		// The rate prompt of a menu scene, at the player's current level; returns whether it shows.
		static bool ShowRate(int level, bool completed)
		{
			PersistentData.CurrentLevel = level;
			PersistentData.CurrentGameCompleted = completed;
			int dialogs = Player.Dialogs.Count;
			// A fresh RateMessage decides within two frames whether to open its dialog.
			new GameObject("RateMessage").AddComponent<RateMessage>();
			Player.RunFrames(2);
			return Player.Dialogs.Count > dialogs;
		}

		[Fact]
		public void RatePromptAfterLevelTenOpensTheStorePageOnYes()
		{
			BootBehindTheLicenceCheck();
			SetGame("G0001");

			Assert.True(ShowRate(10, false));
			// Button 0 is Rate now, 1 is No thanks and 2 is Later.
			Assert.Equal(new[] { "Enjoying the game?", "Rate now", "No, thanks", "Later" }, Player.Dialogs[0].Buttons.Prepend(Player.Dialogs[0].Title));
			Player.PressDialogButton(0);
			Player.RunFrames(2);

			// Rate now opens the store page for the game's package.
			Assert.Equal(new[] { "market://details?id=com.synoro.game" }, Player.OpenedUrls);
			// 999 marks the prompt as done, so even level 24 with the game completed stays quiet.
			Assert.Equal(999, PersistentData.RateShownLevel);
			Assert.False(ShowRate(24, true));
		}

		[Fact]
		public void RatePromptLaterComesBackAtTheNextLevelNamedOrTheGamesEndAndNoEndsIt()
		{
			BootBehindTheLicenceCheck();
			SetGame("G0001");

			// Level 9 is too early, and level 10 shows the prompt.
			Assert.False(ShowRate(9, false));
			Assert.True(ShowRate(10, false));
			Player.PressDialogButton(2);
			Player.RunFrames(2);
			// Later records the level it was shown at, 10. Levels 10 and 23 then stay quiet, while
			// a completed game shows it even at level 12.
			Assert.Equal(10, PersistentData.RateShownLevel);
			Assert.False(ShowRate(10, false));
			Assert.False(ShowRate(23, false));
			Assert.True(ShowRate(12, true));
			Player.PressDialogButton(2);
			Player.RunFrames(2);
			Assert.Equal(999, PersistentData.RateShownLevel);

			// With 10 recorded, level 24 shows the prompt again. No thanks then ends it with 999
			// and opens no page.
			PersistentData.RateShownLevel = 10;
			Assert.True(ShowRate(24, false));
			Player.PressDialogButton(1);
			Player.RunFrames(2);
			Assert.Equal(999, PersistentData.RateShownLevel);
			Assert.Empty(Player.OpenedUrls);
		}

		[Fact]
		public void ShareWritesTheScreenshotAndOpensTheShareSheetWithTheText()
		{
			BootBehindTheLicenceCheck();
			UIActions actions = GameObject.Find("UIActions").GetComponent<UIActions>();

			actions.ShareWithScreenShot("_SHARE_TEXT");
			Player.RunFrames(2);

			string path = Application.persistentDataPath + "/Screenshot.png";
			// Checks the header bytes of the file written at the screenshot path.
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(path).Take(4));
			Assert.Equal(new[] { Localization.GetString("_SHARE_TEXT"), path }, new[] { Player.Shares[0].Text, Player.Shares[0].ImagePath });
			// The share text is the localized string, not the key passed in.
			Assert.NotEqual("_SHARE_TEXT", Player.Shares[0].Text);
		}

		[Fact]
		public void ShareSendsTheTextAloneWhenTheScreenshotCannotBeWritten()
		{
			BootBehindTheLicenceCheck();
			// A directory at the screenshot's path makes writing the file fail.
			Directory.CreateDirectory(Application.persistentDataPath + "/Screenshot.png");

			GameObject.Find("UIActions").GetComponent<UIActions>().ShareWithScreenShot("_SHARE_TEXT");
			Player.RunFrames(2);

			Assert.Empty(Errors());
			// The share still goes out with the text and a null image path, and no error is
			// logged.
			Assert.Equal(new[] { Localization.GetString("_SHARE_TEXT"), null }, new[] { Player.Shares[0].Text, Player.Shares[0].ImagePath });
		}

		// Boots with the first scene's ranking widget wired to RankingConfigEv, as the inspector does.
		static List<string> BootWithRankingWidget()
		{
			List<string> rankingConfig = new List<string>();
			// The listener is attached through the wireScene hook given to Boot, so it catches the
			// value sent while the scene starts.
			BootBehindTheLicenceCheck(() => Host.SerializedField<UIEvents.ConfigurationEvents>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), "configurationEvents").RankingConfigEv.AddListener(rankingConfig.Add));
			return rankingConfig;
		}

		[Fact]
		public void LeaderboardSignsInAtStartTakesTheScoreAndOpens()
		{
			List<string> rankingConfig = BootWithRankingWidget();

			Assert.IsType<FENVEVEX.GooglePlayGames>(HYRoot.Ranking);
			// A successful sign-in sends ANDROID_ON and makes the signed-in player id the
			// PlayerID.
			Assert.Equal(new[] { "ANDROID_ON" }, rankingConfig);
			Assert.Equal("stand-in-player", SynoRoRoot.PlayerID);
			PersistentData.AddEnemyKilled();
			PersistentData.AddEnemyKilled();
			HYRoot.Ranking.SendScore(PersistentData.EnemiesKilled);
			GameObject.Find("UIActions").GetComponent<UIActions>().ShowLeaderboard();

			// Two kills are reported as a score of 2 on the game's leaderboard, and
			// ShowLeaderboard opens that same board.
			Assert.Equal(new[] { new KeyValuePair<string, long>(FENVEVEX.GooglePlayGames.leaderboardId, 2) }, PlayGamesPlatform.Instance.ReportedScores);
			Assert.Equal(new[] { FENVEVEX.GooglePlayGames.leaderboardId }, PlayGamesPlatform.Instance.ShownLeaderboards);
		}

		[Fact]
		public void LeaderboardIsOffAndQuietWhenSignInFails()
		{
			Player.SetSignInSucceeds(false);
			List<string> rankingConfig = BootWithRankingWidget();

			HYRoot.Ranking.SendScore(5);
			GameObject.Find("UIActions").GetComponent<UIActions>().ShowLeaderboard();

			// A failed sign-in sends ANDROID_OFF, PlayerID falls back to the device identifier,
			// and the score and show calls do nothing.
			Assert.Equal(new[] { "ANDROID_OFF" }, rankingConfig);
			Assert.False(HYRoot.Ranking.IsLoggedIn);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, SynoRoRoot.PlayerID);
			Assert.Empty(PlayGamesPlatform.Instance.ReportedScores);
			Assert.Empty(PlayGamesPlatform.Instance.ShownLeaderboards);
		}

		[Fact]
		public void PushTokenGoesToAnalyticsAndLocalNotificationsEndOnResume()
		{
			Boot();
			string token = HYRoot.PushNotification.Token;
			// The token starts with the device identifier.
			Assert.Equal(SystemInfo.deviceUniqueIdentifier + ":APA91b000000000000", token);
			// The token is sent to analytics as om_registration_id in an om_gcm_enable event.
			Assert.Contains(Tracked(), e => e.Key == "om_gcm_enable" && e.Value.Single().Equals(new KeyValuePair<string, string>("om_registration_id", token)));

			HYRoot.PushNotification.CreateLocalNotification("Come back", 3600f);
			HYRoot.PushNotification.CreateLocalNotification("Come back soon", 7200f);
			// Local notifications are numbered from 1 in creation order.
			Assert.Equal(new[] { 1, 2 }, Player.LocalNotifications.Select(n => n.Id));
			// Pausing keeps them, and resuming clears them all. The next one is numbered 1 again.
			Player.Pause(true);
			Assert.Equal(2, Player.LocalNotifications.Count);
			Player.Pause(false);
			Assert.Empty(Player.LocalNotifications);
			HYRoot.PushNotification.CreateLocalNotification("Come back", 3600f);
			Assert.Equal(1, Player.LocalNotifications[0].Id);
		}

		[Fact]
		public void AnalyticsOffTracksNothing()
		{
			// The Analytics flag in the config text is switched from true to false before boot.
			StartServers("\"Analytics\": \"true\"", "\"Analytics\": \"false\"");
			Boot();
			SetGame("G0001");

			OmniataEvents.TrackChapter("G0002");
			OmniataEvents.TrackLevel("Win", 1, 50f);
			Analytics.TrackRevenue(1.99m, "EUR");
			Player.Pause(true);
			Player.Pause(false);

			// The component still gets its key, yet nothing is tracked, not even om_load on
			// resume.
			Assert.NotNull(HYRoot.Instance.GetComponent<OmniataComponent>().ApiKey);
			Assert.Empty(Tracked());
		}
	}
}
