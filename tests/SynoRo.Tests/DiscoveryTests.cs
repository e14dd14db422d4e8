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
		const string Discovery = "{\"Featured\":[\"L0002\"],\"Chapters\":[\"F0001\",\"L0002\"],\"ForceValidation\":false,\"CountryCode\":\"ES\",\"DownloadGroup\":\"default\"}";
		const string Ann = "F0001 {\"channelName\":\"Ann\",\"searchName\":\"Ann Racer\",\"description\":\"Ann drives\",\"gameTitle\":\"Ann's road\"}";
		const string Bob = "L0002 {\"channelName\":\"Bob\",\"searchName\":\"Bob Blaster\",\"description\":\"Bob shoots\",\"gameTitle\":\"Bob's war\"}";

		readonly string m_server = Path.Combine(Path.GetTempPath(), "synoro-discovery-" + Guid.NewGuid().ToString("N"));
		int m_loads;
		DiscoveryGrid m_grid;
		LandingScreen m_landing;
		DiscoverySettingsList m_settings;

		public DiscoveryTests()
		{
			PersistentDataTests.NewProcess();
			Shown.s_texts.Clear();
		}

		public override void Dispose()
		{
			PersistentDataTests.NewProcess();
			omniata.OmniataComponent.ChannelFolder = null;
			if (Directory.Exists(m_server))
			{
				Directory.Delete(m_server, true);
			}
		}

		// What the screens' widgets are given: "<game id or object name> <text>".
		public class Shown : MonoBehaviour
		{
			public static readonly List<string> s_texts = new List<string>();

			public void Add(string text)
			{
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
			string channels = Path.Combine(m_server, "channels");
			string shared = Path.Combine(m_server, "playclips", "channel_brinetro_android");
			Directory.CreateDirectory(channels);
			File.WriteAllText(Path.Combine(channels, "3.json"), "{\"content\":[{\"Discovery\":" + discovery + "}]}");
			omniata.OmniataComponent.ChannelFolder = channels;
			List<string> lines = new List<string>();
			foreach (string game in games)
			{
				string id = game.Substring(0, 5);
				if (game.Length > 5)
				{
					Media(shared, lines, "discovery_metadata_" + id, "meta.json", Encoding.UTF8.GetBytes(game.Substring(6)));
				}
				Media(shared, lines, "discovery_thumbnail_" + id, "thumb.png", new Texture2D(200, 150).EncodeToPNG());
				Media(shared, lines, "discovery_cover_" + id, "cover.png", new Texture2D(64, 36).EncodeToPNG());
			}
			File.WriteAllLines(Path.Combine(shared, "media.txt"), lines);
			Player.SetPlayClipsContentFolder(Path.Combine(m_server, "playclips"));
		}

		// A media of a PlayClips channel folder (the server's or the device's): a folder with its file, and its line in media.txt.
		static void Media(string channel, List<string> lines, string id, string file, byte[] bytes)
		{
			Directory.CreateDirectory(Path.Combine(channel, id));
			File.WriteAllBytes(Path.Combine(channel, id, file), bytes);
			lines.Add(id + "|default|");
		}

		// The save of a player whose licence check was answered on an earlier run.
		static void Saved(Hashtable values)
		{
			values["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			values["GenuineCheck"] = false;
			File.WriteAllText(PersistentDataTests.SaveFile, Json.jsonEncode(values));
		}

		static T Events<T>(string field)
		{
			return Host.SerializedField<T>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), field);
		}

		// Starts the game; m_loads counts the catalogue's loads (their DiscoveryStart).
		void Launch()
		{
			Boot();
			m_loads = 0;
			Events<UIEvents.StartScreenEvents>("startScreenEvents").DiscoveryStartEv.AddListener(() => m_loads++);
		}

		// The app is closed and started again on the same device, its files kept; before: the device at the new start.
		void Restart(Action before = null)
		{
			Player.Pause(true);
			typeof(UIEvents).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameObject.Find("UIEvents").GetComponent<UIEvents>(), null);
			Directory.Move(Application.persistentDataPath, m_server + "-kept");
			Player.Reset();
			Directory.Delete(Application.persistentDataPath);
			Directory.Move(m_server + "-kept", Application.persistentDataPath);
			PersistentDataTests.NewProcess();
			before?.Invoke();
			Launch();
		}

		// Runs until the catalogue has (again) loaded: the first scene's wiring starts a new set-up at the end of each load.
		void Loaded(int loads = 1)
		{
			int from = m_loads;
			Assert.True(Player.RunUntil(() => m_loads >= from + loads, 900));
		}

		// The discovery screen's objects, made when the catalogue shows, with the inspector wiring of the discovery events.
		void Screens()
		{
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
			Shown screen = new GameObject("Screen").AddComponent<Shown>();
			m_grid = new GameObject("Grid").AddComponent<DiscoveryGrid>();
			m_grid.buttonPrefab = tile;
			DiscoveryFeatured featured = new GameObject("Featured").AddComponent<DiscoveryFeatured>();
			featured.buttonPrefab = tile;
			featured.NoFeaturedGames.AddPersistentListener(screen, "Add", "no featured");
			m_landing = new GameObject("Landing").AddComponent<LandingScreen>();
			m_landing.gameTitle.AddPersistentListener(m_landing.gameObject.AddComponent<Shown>(), "Add");
			m_settings = new GameObject("Settings").AddComponent<DiscoverySettingsList>();
			m_settings.buttonPrefab = row;
			m_settings.NoInstalledGames.AddPersistentListener(screen, "Add", "none installed");
			DiscoveryScreen discovery = GameObject.Find("DiscoveryScreen").GetComponent<DiscoveryScreen>();
			discovery.LandingNoSpace.AddPersistentListener(screen, "Add", "no space");
			discovery.LandingToolTip.AddPersistentListener(screen, "Add", "tooltip");
			UIEvents.DiscoveryEvents events = Events<UIEvents.DiscoveryEvents>("discoveryEvents");
			events.OpenLandingEv.AddPersistentListener(m_landing, "Configure");
			events.StartGameEv.AddPersistentListener(GameObject.Find("UIActions").GetComponent<UIActions>(), "StartGame");
			events.RefreshEv.AddPersistentListener(m_settings, "Refresh");
			events.RefreshEv.AddPersistentListener(m_grid, "Refresh");
			events.ReloadEv.AddPersistentListener(m_grid, "Reload");
			events.ReloadEv.AddPersistentListener(featured, "Reload");
			Player.Frame();
		}

		static GameObject Tile(Component list, string gameId)
		{
			foreach (DiscoveryButton button in list.GetComponentsInChildren<DiscoveryButton>())
			{
				if (button.gameID == gameId)
				{
					return button.gameObject;
				}
			}
			return null;
		}

		// StartGame was reached with this game: its id set up, its credit and its one activation sent.
		static void Started(string gameId, string credit)
		{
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
			Assert.Equal(new[] { "L0002" }, InfluencersDB.Featured);
			Assert.Equal("ES", InfluencersDB.CountryCode);
			Assert.Equal(new[] { "F0001" }, DB.SortedGameList(""));
			Assert.True(DB.IsLoaded);
			Assert.True(Player.RunUntil(() => PurchasesManager.IsInitialize, 900));
			Assert.Empty(Player.Dialogs);
			Assert.Empty(Errors());
		}
	}
}
