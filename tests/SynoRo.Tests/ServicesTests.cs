// Services: ads, analytics, the game's backends (over the servers' stand-in) and online sync, support
// chat, rate prompt, share, leaderboard and push.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
			// Statics that outlive a boot: the ads' state and the coroutine locks of runs stopped mid-way.
			foreach (string field in new[] { "videoReady", "interstitialReady", "lastTimeAdShowed" })
			{
				typeof(HYAds).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field == "lastTimeAdShowed" ? (object)0f : false);
			}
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
