/*
 * Drives the discovery catalogue through whole game starts and checks what it loads, sorts and
 * shows. Serve writes the discovery config channel and the PlayClips server folder, and Saved
 * writes the save; both run before Launch. Launch boots the game, counts catalogue loads through
 * DiscoveryStartEv and routes the discovery screen's notices to a Shown recorder. Loaded runs
 * frames until that count rises, and Screens, called after it, builds the grid, featured list,
 * landing page and settings list with their event wiring. Shown.s_texts is static, so it gathers
 * every widget's text across the restarts of one test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using FENVEVEX;
using SynoRo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	// The game catalogue: set-up, discovery config, catalogue database and screens. Each start is one whose licence check an earlier
	// run answered (saved GenuineCheck false); the device, the PlayClips server and the config channels are the stand-ins.
	public class DiscoveryTests : GameTest
	{
		/// <summary>
		/// With this config an empty search lists only F0001, since L0002 is featured, while a
		/// search such as "a" lists both, as the tests assert.
		/// </summary>
		const string Discovery = "{\"Featured\":[\"L0002\"],\"Chapters\":[\"F0001\",\"L0002\"],\"ForceValidation\":false,\"CountryCode\":\"ES\",\"DownloadGroup\":\"default\"}";
		/// <summary>
		/// Game entries in Serve's form: a five-character id, one space, then the metadata JSON,
		/// which Serve takes from index 6. The channel names become the credit that Started checks,
		/// and the game titles appear on the landing page and settings rows.
		/// </summary>
		const string Ann = "F0001 {\"channelName\":\"Ann\",\"searchName\":\"Ann Racer\",\"description\":\"Ann drives\",\"gameTitle\":\"Ann's road\"}";
		const string Bob = "L0002 {\"channelName\":\"Bob\",\"searchName\":\"Bob Blaster\",\"description\":\"Bob shoots\",\"gameTitle\":\"Bob's war\"}";

		/// <summary>
		/// A fresh folder per test instance, so no test sees another's server files. Dispose
		/// deletes it, and Restart uses the sibling path ending in "-kept" to hold the device's
		/// files during a reset.
		/// </summary>
		readonly string m_server = Path.Combine(Path.GetTempPath(), "synoro-discovery-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Zeroed by each Launch and raised once per DiscoveryStartEv. Loaded compares it with its
		/// value on entry, so each call waits for one more load.
		/// </summary>
		int m_loads;
		DiscoveryGrid m_grid;
		DiscoveryFeatured m_featured;
		LandingScreen m_landing;
		DiscoverySettingsList m_settings;

		public DiscoveryTests()
		{
			// GameID and the recorded texts are static and outlive a test. Clearing both lets the
			// GameID checks and the exact-order checks on s_texts see only this test's values.
			typeof(SynoRoRoot).GetProperty("GameID").SetValue(null, null);
			Shown.s_texts.Clear();
		}

		public override void Dispose()
		{
			// Clears the channel folder so a later test's config lookups don't point into a
			// deleted folder. The recursive delete removes the whole server tree.
			omniata.OmniataComponent.ChannelFolder = null;
			if (Directory.Exists(m_server))
			{
				Directory.Delete(m_server, true);
			}
		}

		// What the screens' widgets are given: "<game id or object name> <text>".
		public class Shown : MonoBehaviour
		{
			/// <summary>
			/// Entries come in the order the listeners fire, and one test asserts the whole list in
			/// that order.
			/// </summary>
			public static readonly List<string> s_texts = new List<string>();

			public void Add(string text)
			{
				// The prefix is the tile's game id, else the settings row's, else the object's
				// name. The landing object gives "Landing Ann's road" and the notice recorder
				// gives "Screen no space".
				DiscoveryButton tile = GetComponent<DiscoveryButton>();
				DiscoverySettingsButton row = GetComponent<DiscoverySettingsButton>();
				s_texts.Add((tile != null ? tile.gameID : row != null ? row.gameID : name) + " " + text);
			}
		}

		static DiscoveryDatabase DB
		{
			get { return DiscoveryScreen.DB; }
		}

		// The config channel 3 (discovery) and the PlayClips server's shared channel, with each game's metadata ("<id> <json>"; an id
		// alone has none), thumbnail and cover in the group "default".
		void Serve(string discovery, params string[] games)
		{
			// Calling Serve again overwrites 3.json and media.txt, which is how a test changes the
			// server between restarts. Media folders written earlier stay on disk.
			string channels = Path.Combine(m_server, "channels");
			string shared = Path.Combine(m_server, "playclips", "channel_brinetro_android");
			Directory.CreateDirectory(channels);
			// The discovery JSON is wrapped as the single entry of "content".
			File.WriteAllText(Path.Combine(channels, "3.json"), "{\"content\":[{\"Discovery\":" + discovery + "}]}");
			omniata.OmniataComponent.ChannelFolder = channels;
			List<string> lines = new List<string>();
			foreach (string game in games)
			{
				// An entry of exactly five characters is an id with no metadata. It still gets a
				// thumbnail and cover, as "L0004" does in the metadata test, where the catalogue
				// drops it.
				string id = game.Substring(0, 5);
				if (game.Length > 5)
				{
					Media(shared, lines, "discovery_metadata_" + id, "meta.json", Encoding.UTF8.GetBytes(game.Substring(6)));
				}
				// These pixel sizes, 200×150 and 64×36, are asserted later as sprite bounds,
				// showing the pictures loaded at full size.
				Media(shared, lines, "discovery_thumbnail_" + id, "thumb.png", new Texture2D(200, 150).EncodeToPNG());
				Media(shared, lines, "discovery_cover_" + id, "cover.png", new Texture2D(64, 36).EncodeToPNG());
			}
			// Written once after the loop, so the file lists every media of every game, one line
			// each.
			File.WriteAllLines(Path.Combine(shared, "media.txt"), lines);
			Player.SetPlayClipsContentFolder(Path.Combine(m_server, "playclips"));
		}

		// A media of a PlayClips channel folder (the server's or the device's): a folder with its file, and its line in media.txt.
		static void Media(string channel, List<string> lines, string id, string file, byte[] bytes)
		{
			Directory.CreateDirectory(Path.Combine(channel, id));
			File.WriteAllBytes(Path.Combine(channel, id, file), bytes);
			// Each line names the media, the group "default" (the config's DownloadGroup) and an
			// empty last field.
			lines.Add(id + "|default|");
		}

		// The save of a player whose licence check was answered on an earlier run.
		static void Saved(Hashtable values)
		{
			// The write replaces the whole file, so the hashtable passed in is the complete save
			// apart from these two values. Restart's before action uses this to give the next
			// start a different save.
			values["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			values["GenuineCheck"] = false;
			File.WriteAllText(PersistentDataTests.SaveFile, Json.jsonEncode(values));
		}

		static T Events<T>(string field)
		{
			// Reads a serialized event set from the UIEvents object, which exists only once Boot
			// has built the first scene.
			return Host.SerializedField<T>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), field);
		}

		// Starts the game; m_loads counts the catalogue's loads (their DiscoveryStart), "Screen" shows the discovery screen's notices.
		void Launch()
		{
			// Boot comes first because UIEvents and DiscoveryScreen exist only in the built first
			// scene. The counter is zeroed after Boot and before the listener is added, so each
			// start counts from 0.
			Boot();
			m_loads = 0;
			Events<UIEvents.StartScreenEvents>("startScreenEvents").DiscoveryStartEv.AddListener(() => m_loads++);
			Shown screen = new GameObject("Screen").AddComponent<Shown>();
			DiscoveryScreen discovery = GameObject.Find("DiscoveryScreen").GetComponent<DiscoveryScreen>();
			discovery.LandingNoSpace.AddPersistentListener(screen, "Add", "no space");
			discovery.LandingToolTip.AddPersistentListener(screen, "Add", "tooltip");
		}

		// The app is closed and started again on the same device, its files kept; before: the device at the new start.
		void Restart(Action before = null)
		{
			Player.Pause(true);
			// Invoked by hand because the reset destroys objects without messages, as the base
			// constructor also handles.
			typeof(UIEvents).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameObject.Find("UIEvents").GetComponent<UIEvents>(), null);
			// The data folder is moved aside before the reset and moved back after it. The reset
			// leaves an empty folder at that path, which is deleted because Directory.Move needs a
			// destination that doesn't exist.
			Directory.Move(Application.persistentDataPath, m_server + "-kept");
			Player.Reset();
			Directory.Delete(Application.persistentDataPath);
			Directory.Move(m_server + "-kept", Application.persistentDataPath);
			// NewProcess resets the game's statics as a new process has them. The before action
			// runs once the files are back, so it can rewrite the save or change the device ahead
			// of Launch.
			PersistentDataTests.NewProcess();
			before?.Invoke();
			Launch();
		}

		// Runs until the catalogue has loaded.
		void Loaded()
		{
			int from = m_loads;
			// Fails the test if no new load comes within 900 frames.
			Assert.True(Player.RunUntil(() => m_loads > from, 900));
		}

		// The discovery screen's objects, made when the catalogue shows, with the inspector wiring of the discovery events.
		void Screens()
		{
			// One tile prefab serves both the grid and the featured list. The state, progress and
			// name events record their own string, and the download event records the fixed word
			// "download".
			GameObject tile = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Tile");
				DiscoveryButton button = go.AddComponent<DiscoveryButton>();
				button.Picture = go.AddComponent<Image>();
				Shown shown = go.AddComponent<Shown>();
				button.StateEv.AddPersistentListener(shown, "Add");
				button.ProgressEv.AddPersistentListener(shown, "Add");
				button.NameEv.AddPersistentListener(shown, "Add");
				button.DownloadEv.AddPersistentListener(shown, "Add", "download");
				return go;
			});
			GameObject row = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Row");
				DiscoverySettingsButton button = go.AddComponent<DiscoverySettingsButton>();
				button.gameThumb = go.AddComponent<Image>();
				button.gameTitle.AddPersistentListener(go.AddComponent<Shown>(), "Add");
				return go;
			});
			// The "Screen" recorder is made by Launch, so Screens must follow Launch, and follow
			// Loaded too, since the lists fill from the catalogue.
			Shown screen = GameObject.Find("Screen").GetComponent<Shown>();
			m_grid = new GameObject("Grid").AddComponent<DiscoveryGrid>();
			m_grid.buttonPrefab = tile;
			m_featured = new GameObject("Featured").AddComponent<DiscoveryFeatured>();
			m_featured.buttonPrefab = tile;
			m_landing = new GameObject("Landing").AddComponent<LandingScreen>();
			m_landing.gameTitle.AddPersistentListener(m_landing.gameObject.AddComponent<Shown>(), "Add");
			m_settings = new GameObject("Settings").AddComponent<DiscoverySettingsList>();
			m_settings.buttonPrefab = row;
			m_settings.NoInstalledGames.AddPersistentListener(screen, "Add", "none installed");
			UIEvents.DiscoveryEvents events = Events<UIEvents.DiscoveryEvents>("discoveryEvents");
			// RefreshEv reaches both the settings list and the grid, and ReloadEv reaches both the
			// grid and the featured list.
			events.OpenLandingEv.AddPersistentListener(m_landing, "Configure");
			events.StartGameEv.AddPersistentListener(GameObject.Find("UIActions").GetComponent<UIActions>(), "StartGame");
			events.RefreshEv.AddPersistentListener(m_settings, "Refresh");
			events.RefreshEv.AddPersistentListener(m_grid, "Refresh");
			events.ReloadEv.AddPersistentListener(m_grid, "Reload");
			events.ReloadEv.AddPersistentListener(m_featured, "Reload");
			Player.RunFrames(2);
		}

		static GameObject Tile(Component list, string gameId)
		{
			// If no tile has the id, Array.Find returns null and the test ends in a
			// NullReferenceException.
			return Array.Find(list.GetComponentsInChildren<DiscoveryButton>(), button => button.gameID == gameId).gameObject;
		}

		// StartGame was reached with this game: its id set up, its credit and its one activation sent.
		static void Started(string gameId, string credit)
		{
			// For F0001, GameID must be "F0001" and the credit "Ann", its channel name. There must
			// also be exactly one ACTIVATION event naming "f0001_android"; a second one fails
			// Assert.Single.
			Assert.Equal(gameId, SynoRoRoot.GameID);
			Assert.Equal(credit, FENVEVEX.Config.GetString("Localization", "YoutuberName"));
			Assert.Single(Player.PlayClipsEvents, e => e.StartsWith("ACTIVATION|") && e.Contains(gameId.ToLower() + "_android"));
		}

		[Fact]
		public void SetUpAfterTheCheckStartsTheStoreInstallsTheNewConfigAndLoadsTheCatalogue()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable());

			Launch();

			Loaded();
			// Three hundred more frames must bring no second load, so the catalogue loads once per
			// start.
			Player.RunFrames(300);
			Assert.Equal(1, m_loads);
			// These values come from the served channel, not from the bundled config, which the
			// config test shows featuring F0001.
			Assert.Equal(new[] { "L0002" }, InfluencersDB.Featured);
			Assert.Equal("ES", InfluencersDB.CountryCode);
			Assert.Equal(new[] { "F0001" }, DB.SortedGameList(""));
			Assert.True(DB.IsLoaded);
			Assert.True(Player.RunUntil(() => PurchasesManager.IsInitialize, 900));
			Assert.Empty(Player.Dialogs);
			Assert.Empty(Errors());
		}

		[Fact]
		public void OnlyAPlayerWithAnUnlockedGameIsAskedOnceToRestoreAndAVipBecomesPremium()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable());
			Launch();
			Loaded();
			PersistentData.UnlockGame("F0001");

			// Asked neither then nor after unlocking a game.
			Restart();
			Loaded();
			Assert.Empty(Player.Dialogs);

			Restart(() =>
			{
				// This start's save lists F0001 as unlocked and lacks AskGamesRestore, and the
				// store holds an unlock_vip purchase to restore.
				Saved(new Hashtable { { "GamesDelta", new ArrayList { "F0001" } } });
				Player.SetStorePurchase("unlock_vip");
			});
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
			Assert.Equal("Restore purchases", Player.Dialogs[0].Title);
			// The catalogue waits while the question is open, and it loads after the button press.
			Assert.False(DB.IsLoaded);
			Player.PressDialogButton(0);
			Loaded();
			Assert.True(PersistentData.IsVip && PersistentData.IsPremium && PersistentData.IsGameUnlocked("L0002"));
			Assert.Equal(30000, Convert.ToInt32(((Hashtable)PersistentData.GetOnlineData()["Coins"])["L0002"]));

			// The third start asks nothing, so the question comes only once.
			Restart();
			Loaded();
			Assert.Empty(Player.Dialogs);
			Assert.Empty(Errors());
		}

		[Fact]
		public void OfflineTheFirstCatalogueWaitsForANetworkLaterOnesShowTheDevicesMediaAndASlowServerTimesOut()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable());
			// With no network, the first start shows "No connection", and the load waits for the
			// dialog's button.
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			Launch();
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
			Assert.Equal("No connection", Player.Dialogs[0].Title);
			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			Player.PressDialogButton(0);
			Loaded();
			// Featured F0001 and the list L0002 match the bundled config that the config test
			// falls back to, not the served one.
			Assert.Equal(new[] { "F0001" }, InfluencersDB.Featured);
			Assert.Equal(new[] { "L0002" }, DB.SortedGameList(""));
			// The server's config now has no featured games and only L0002 in its chapters.
			Serve("{\"Featured\":[],\"Chapters\":[\"L0002\"],\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}", Ann, Bob);

			Restart(() => Player.SetInternetReachability(NetworkReachability.NotReachable));
			Loaded();
			// Offline, the games again match the bundled config. L0002's title comes from metadata
			// kept on the device since the first start.
			Assert.Equal(new[] { "F0001", "L0002" }, InfluencersDB.Games);
			Assert.Equal("Bob's war", DB.GetItemById("L0002").Title);

			// The server would answer after a minute: the catalogue shows what the device has after 10 s.
			Restart(() =>
			{
				Player.SetPlayClipsContentFolder(Path.Combine(m_server, "playclips"));
				Player.SetPlayClipsServerDelay(60f);
			});
			// At 60 frames a second, 780 frames are 13 s, which is past the 10 s limit and short
			// of the 60 s server delay.
			Assert.True(Player.RunUntil(() => m_loads > 0, 60 * 13));
			Assert.Equal(new[] { "L0002" }, DB.SortedGameList(""));
			Assert.Empty(Player.Dialogs);
			Assert.Empty(Errors());
		}

		[Fact]
		public void DiscoveryConfigIsReadFromTheDownloadedFileElseFromResources()
		{
			Boot();
			string version = null;
			Events<UIEvents.ConfigurationEvents>("configurationEvents").VersionStringEv.AddListener(s => version = s);
			// The downloaded copy has ForceValidation true and group "b", because every "false"
			// and "default" is replaced. It keeps country ES, which the version string takes as a
			// suffix: "1_0 - 1.0ES".
			ConfigTests.WriteDownloaded("DiscoveryConfig", "{\"content\":[{\"Discovery\":" + Discovery.Replace("false", "true").Replace("default", "b") + "}]}");

			InfluencersDB.LoadDiscoveryConfig();

			Assert.Equal(new[] { "L0002" }, InfluencersDB.Featured);
			Assert.Equal(new[] { "F0001", "L0002" }, InfluencersDB.Games);
			Assert.True(InfluencersDB.forceValidation);
			Assert.Equal("b", InfluencersDB.DownloadGroup);
			Assert.Equal("1_0 - 1.0ES", version);

			// The cut-off file can't be parsed, so each checked value falls back to the bundled
			// config. That gives featured F0001, no forced validation, group "default" and a
			// version with no suffix.
			ConfigTests.WriteDownloaded("DiscoveryConfig", "{\"content\":[{\"Discovery\":");
			InfluencersDB.LoadDiscoveryConfig();

			Assert.Equal(new[] { "F0001" }, InfluencersDB.Featured);
			Assert.False(InfluencersDB.forceValidation);
			Assert.Equal("default", InfluencersDB.DownloadGroup);
			Assert.Equal("1_0 - 1.0", version);
		}

		[Fact]
		public void CatalogueKeepsTheItemsWithGoodMetadataAndBuildsItsFeaturedAndSearchLists()
		{
			// Traced: the first Replace adds L0003 and L0004 to the end of Chapters, and the
			// second makes Featured L0003 then L0002. L0003's metadata is cut-off JSON and L0004
			// has none, so both are dropped and only L0002 shows as featured.
			Serve(Discovery.Replace("\"L0002\"],\"F", "\"L0002\",\"L0003\",\"L0004\"],\"F").Replace("[\"L0002\"],\"C", "[\"L0003\",\"L0002\"],\"C"), Ann, Bob, "L0003 {\"channelName\":", "L0004");
			Saved(new Hashtable());

			Launch();

			Loaded();
			Screens();
			Assert.Equal(new[] { "L0002" }, Array.ConvertAll(m_featured.GetComponentsInChildren<DiscoveryButton>(), button => button.gameID));
			Assert.Equal(new[] { "F0001" }, DB.SortedGameList(""));
			// Any non-empty search includes featured games. "a" matches both names, and "BOB"
			// matches Bob whatever the case.
			Assert.Equal(new[] { "F0001", "L0002" }, DB.SortedGameList("a"));
			Assert.Equal(new[] { "L0002" }, DB.SortedGameList("BOB"));
			Assert.Equal("Bob", DB.GetItemById("L0002").ChannelName);
			Assert.Throws<KeyNotFoundException>(() => DB.GetItemById("L0003"));
			Assert.Throws<KeyNotFoundException>(() => DB.GetItemById("L0004"));
			Assert.StartsWith(Application.persistentDataPath, DB.GetItemById("F0001").CoverPath);
			Assert.Empty(Errors());
		}

		[Fact]
		public void UnlockedUnfinishedGamesComeFirstThenCompletedThenLockedInOrderAndPicturesLoadWhole()
		{
			string[] games = new string[6];
			string ids = "";
			for (int i = 1; i <= 6; i++)
			{
				games[i - 1] = "L010" + i + " {\"channelName\":\"C" + i + "\",\"searchName\":\"Game " + i + "\",\"hidden\":" + (i == 6 ? "true" : "false") + "}";
				ids += (i > 1 ? "," : "") + "\"L010" + i + "\"";
			}
			Serve("{\"Featured\":[],\"Chapters\":[" + ids + "],\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}", games);
			// L0102 at level 3, L0104 at 30 and completed, and L0105 at 8 are unlocked; the rest
			// are locked. With AskGamesRestore 2 the load runs without the restore dialog seen in
			// the VIP test.
			Saved(new Hashtable { { "AskGamesRestore", 2 }, { "GamesDelta", new ArrayList { "L0102", "L0104", "L0105" } },
				{ "CurrentLevel", new Hashtable { { "L0102", 3 }, { "L0104", 30 }, { "L0105", 8 } } }, { "GameCompleted", new Hashtable { { "L0104", true } } } });
			Launch();
			Loaded();

			// Traced: unlocked unfinished games come first by level, L0105 (8) before L0102 (3),
			// then the completed L0104, then the locked L0101 and L0103 in catalogue order. The
			// hidden L0106 is found only by "!#" plus its exact search name.
			Assert.Equal(new[] { "L0105", "L0102", "L0104", "L0101", "L0103" }, DB.SortedGameList(""));
			Assert.Equal(new[] { "L0106" }, DB.SortedGameList("!#Game 6"));
			Image thumb = new GameObject("Thumb").AddComponent<Image>();
			Image cover = new GameObject("Cover").AddComponent<Image>();
			DB.LoadThumbImage("l0101", thumb);
			DB.LoadCoverImage("L0101", cover);
			Player.RunFrames(2);
			Assert.Equal(new Vector2(200, 150), (Vector2)thumb.sprite.bounds.size);
			Assert.Equal(new Vector2(64, 36), (Vector2)cover.sprite.bounds.size);
		}

		[Fact]
		public void UnlockedGamesOfEqualProgressKeepTheirCatalogueOrder()
		{
			// Twenty unlocked ids, L0210 to L0229, none with progress, so every sort key ties.
			// Twenty is more than the 16 elements Array.Sort handles by insertion sort, so an
			// unstable sort could reorder them.
			string[] ids = new string[20];
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = "L02" + (10 + i);
			}
			Serve("{\"Featured\":[],\"Chapters\":[\"" + string.Join("\",\"", ids) + "\"],\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}",
				Array.ConvertAll(ids, id => id + " {\"searchName\":\"" + id + "\"}"));
			Saved(new Hashtable { { "AskGamesRestore", 2 }, { "GamesDelta", new ArrayList(ids) } });
			Launch();
			Loaded();

			Assert.Equal(ids, DB.SortedGameList(""));
		}

		[Fact]
		public void ALockedGameOpensItsLandingPageWhichStartsIt()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable());
			Launch();
			Loaded();
			Screens();

			// Clicking the locked F0001 tile opens its landing page, and StartGame unlocks and
			// starts it with no purchase.
			Player.Click(Tile(m_grid, "F0001"));
			m_landing.StartGame();

			Assert.Contains("Landing Ann's road", Shown.s_texts);
			Assert.True(PersistentData.IsGameUnlocked("F0001"));
			Started("F0001", "Ann");
		}

		[Fact]
		public void TilesShowStateAndFreeProgressAndTheLandingPageStartsOnlyAPaidPurchase()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable { { "AskGamesRestore", 2 }, { "GamesDelta", new ArrayList { "F0001" } }, { "CurrentLevel", new Hashtable { { "F0001", 14 } } } });
			Launch();
			Loaded();
			Screens();

			// Traced: the empty settings list records first. The F0001 grid tile shows 10/30
			// although the save says 14; the premium test shows 14/30. Then come its download
			// prompt, state and name, while L0002 appears only in the featured list.
			Assert.Equal(new[] { "Screen none installed", "F0001 10/30", "F0001 download", "F0001 purchased", "F0001 Ann", "L0002 notpurchased", "L0002 Bob" }, Shown.s_texts);
			Assert.Equal(new Vector2(200, 150), (Vector2)Tile(m_grid, "F0001").GetComponent<Image>().sprite.bounds.size);

			Player.Click(Tile(m_featured, "L0002"));
			// With no purchase in the store the attempt fails with a dialog and no game starts.
			m_landing.PurchaseGame();
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 900));
			Assert.Equal("Purchase failed", Player.Dialogs[0].Title);
			Player.PressDialogButton(0);
			Assert.Null(SynoRoRoot.GameID);

			// A stored "unlock" purchase completes the attempt, makes the player premium and
			// starts L0002.
			Player.SetStorePurchase("unlock");
			m_landing.PurchaseGame();
			Assert.True(Player.RunUntil(() => SynoRoRoot.GameID != null, 600));
			Assert.True(PersistentData.IsPremium);
			Started("L0002", "Bob");
		}

		[Fact]
		public void APremiumPlayersGameStartsAtOnceButADownloadNeedsFreeSpace()
		{
			Serve(Discovery, Ann, Bob);
			Saved(new Hashtable { { "AskGamesRestore", 2 }, { "IsPremium", true }, { "GameBundle", new Hashtable { { "F0001", true } } }, { "CurrentLevel", new Hashtable { { "F0001", 14 } } } });
			Player.SetDeviceFreeSpace(DiscoveryScreen.LANDING_MIN_FREE_SPACE - 1);
			Launch();
			Loaded();
			Screens();
			Assert.Contains("F0001 14/30", Shown.s_texts);
			Shown.s_texts.Clear();

			Player.Click(Tile(m_featured, "L0002"));
			// L0002 isn't downloaded, so with too little space its tile only raises the no-space
			// notice.
			Assert.Equal(new[] { "Screen no space" }, Shown.s_texts);
			// F0001 is downloaded (GameBundle), so it starts despite the space.
			Player.Click(Tile(m_grid, "F0001"));
			Started("F0001", "Ann");

			// Exactly the minimum is enough, so the bound is inclusive.
			Player.SetDeviceFreeSpace(DiscoveryScreen.LANDING_MIN_FREE_SPACE);
			Player.Click(Tile(m_featured, "L0002"));
			Started("L0002", "Bob");
		}

		[Fact]
		public void SearchFillsTheGridWithTheMatchesAndHidesTheOtherTiles()
		{
			string[] games = { Ann, "L0102 {\"searchName\":\"Racer 2\"}", "L0103 {\"searchName\":\"Racer 3\"}", "L0104 {\"searchName\":\"Racer 4\"}",
				"L0105 {\"searchName\":\"Racer 5\"}", "L0106 {\"searchName\":\"Racer 6\"}", "L0107 {\"searchName\":\"Secret Racer\",\"hidden\":true}" };
			Serve("{\"Featured\":[\"L0102\",\"L0103\",\"L0104\",\"L0105\",\"L0106\"],\"Chapters\":[\"F0001\",\"L0102\",\"L0103\",\"L0104\",\"L0105\",\"L0106\",\"L0107\"],"
				+ "\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}", games);
			Saved(new Hashtable());
			Launch();
			Loaded();
			Screens();
			DiscoverySearch search = new GameObject("Search").AddComponent<DiscoverySearch>();
			search.OnEmptySearch = new UnityEngine.Events.UnityEvent();
			search.OnEmptySearch.AddPersistentListener(GameObject.Find("Screen").GetComponent<Shown>(), "Add", "empty search");
			Func<string[]> shown = () => Array.ConvertAll(m_grid.GetComponentsInChildren<DiscoveryButton>(), button => button.gameID);

			// For "r", and later "ra", only F0001 comes up, while "racer" brings all six visible
			// games, featured ones included.
			m_grid.FilterElements("r");
			Assert.Equal(new[] { "F0001" }, shown());
			m_grid.FilterElements("racer");
			Assert.Equal(new[] { "F0001", "L0102", "L0103", "L0104", "L0105", "L0106" }, shown());
			m_grid.FilterElements("!#Secret Racer");
			Assert.Equal(new[] { "L0107" }, shown());
			m_grid.FilterElements("");
			// The empty search raises OnEmptySearch once, and "ra" through DiscoverySearch fills
			// the grid as FilterElements does.
			search.SearchChanged("");
			search.SearchChanged("ra");
			Assert.Equal(new[] { "F0001" }, shown());
			Assert.Single(Shown.s_texts, "Screen empty search");
		}

		[Fact]
		public void SettingsListTheDownloadedGamesAndClearingOneDeletesItsMedia()
		{
			Serve(Discovery, Ann, Bob);
			// F0001 has its game bundle and L0002 its media bundle, so both count as downloaded
			// and get settings rows.
			Saved(new Hashtable { { "AskGamesRestore", 2 }, { "GamesDelta", new ArrayList { "F0001", "L0002" } },
				{ "GameBundle", new Hashtable { { "F0001", true } } }, { "MediaBundle", new Hashtable { { "L0002", true } } } });
			// F0001's device channel folder, holding one media that clearing the game must delete.
			string media = Path.Combine(Application.persistentDataPath, "playclips", "f0001_android");
			List<string> lines = new List<string>();
			Media(media, lines, "bundle_android", "game.bundle", new byte[8]);
			File.WriteAllLines(Path.Combine(media, "media.txt"), lines);
			Player.SetDeviceFreeSpace(DiscoveryScreen.LANDING_MIN_FREE_SPACE - 1);
			Launch();
			Loaded();
			// At load with too little space the screen shows its tooltip, then the no-space
			// notice.
			Assert.Equal(new[] { "Screen tooltip", "Screen no space" }, Shown.s_texts);
			Screens();
			Assert.Contains("F0001 Ann's road", Shown.s_texts);
			Assert.Contains("L0002 Bob's war", Shown.s_texts);

			Array.Find(m_settings.GetComponentsInChildren<DiscoverySettingsButton>(), row => row.gameID == "F0001").Select();
			Player.Frame();
			Assert.False(Directory.Exists(Path.Combine(media, "bundle_android")));
			Assert.False(PersistentData.IsGameDownloaded("F0001"));
			Assert.Equal(new[] { "L0002" }, Array.ConvertAll(m_settings.GetComponentsInChildren<DiscoverySettingsButton>(), row => row.gameID));
			// Clearing the last game leaves no rows and raises the none-installed notice.
			m_settings.GetComponentInChildren<DiscoverySettingsButton>().Select();
			Player.Frame();
			Assert.Contains("Screen none installed", Shown.s_texts);
			Assert.Null(m_settings.GetComponentInChildren<DiscoverySettingsButton>());

			// The tooltip shows once.
			Restart();
			Loaded();
			// Restart doesn't clear s_texts, so this covers both starts: the second start adds no
			// tooltip.
			Assert.Single(Shown.s_texts, "Screen tooltip");
		}
	}
}
