// Loading a game and the level flow: content from the PlayClips content server, the item database, scenes, menu, levels and
// the ads between levels. Each test serves its own content (bundles in the engine stand-in's format, with AssetBundleHeader's
// footer) and builds the scenes' objects the flow needs, as the server and the scenes would deliver them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FENVEVEX;
using SynoRo.Example;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	/// <summary>
	/// Runs the game's loading and level flow end to end against a content server that each test
	/// builds in its own temporary folder. The constructor resets process statics and hooks the
	/// spinner's events, so every show, hide and progress message lands in m_seen in order, mixed
	/// with the names of scenes as they are built. ServeGame writes the catalogue and the shared
	/// and game channels and registers the objects their bundles deliver; Saved writes the save
	/// file; StartFromCatalogue boots, registers the scenes, waits for the catalogue and starts a
	/// game. Tests then drive UIActions or buttons, pump frames through Await, and compare m_seen,
	/// saved values and LevelSettings with the served objects. Dispose unhooks the listeners,
	/// resets the statics and deletes the server folder.
	/// </summary>
	public class LevelFlowTests : GameTest
	{
		// The content server's channels: the shared one, and the game's (by default its chapter's name with the platform suffix).
		string m_shared = "channel_brinetro_android", m_game;
		/// <summary>
		/// Each bundle object's registration with the player, kept so that RestartOffline can run
		/// them all again after Player.Reset.
		/// </summary>
		readonly List<Action> m_registered = new List<Action>();
		/// <summary>
		/// A GUID keeps each test's server folder apart. Dispose deletes it, and RestartOffline
		/// uses this path with "-device" added as a place to keep the device's files.
		/// </summary>
		readonly string m_server = Path.Combine(Path.GetTempPath(), "synoro-levels-" + Guid.NewGuid().ToString("N"));
		// What the player saw: scenes built, spinner shown/hidden and loading texts, in order.
		readonly List<string> m_seen = new List<string>();
		/// <summary>
		/// Served objects by name. Bundle looks entries up by file name without extension, so
		/// "assets/enemies/bo01.prefab" finds "bo01". Tests compare LevelSettings with these same
		/// instances.
		/// </summary>
		readonly Dictionary<string, UnityEngine.Object> m_objects = new Dictionary<string, UnityEngine.Object>();
		/// <summary>
		/// Held as fields so that Dispose removes the same listener instances the constructor
		/// added.
		/// </summary>
		readonly StringEvent m_message = new StringEvent();
		readonly UnityEvent m_show = new UnityEvent(), m_hide = new UnityEvent();

		public LevelFlowTests()
		{
			// Statics are reset before any listener is added, so the test starts from a fresh
			// process state.
			NewProcess();
			m_message.AddListener(m_seen.Add);
			m_show.AddListener(() => m_seen.Add("show"));
			m_hide.AddListener(() => m_seen.Add("hide"));
			// The spinner's events forward to these UnityEvents, whose listeners append to m_seen.
			// A progress message is stored as its own text.
			UIEvents.SpinnerEvents.ProgressMessage.AddListener(m_message);
			UIEvents.SpinnerEvents.ShowSpinner.AddListener(m_show);
			UIEvents.SpinnerEvents.HideSpinner.AddListener(m_hide);
		}

		// The statics a new process starts with, also those of the database, the spinner, the ads and the loaded game.
		static unsafe void NewProcess()
		{
			// Static fields that are neither const nor readonly get their default value: zero for
			// value types, null for references. Readonly and const fields are left as they are.
			PersistentDataTests.NewProcess();
			foreach (System.Type type in new[] { typeof(DB), typeof(UIActions), typeof(HYAds), typeof(SynoRoRoot) })
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
				{
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
				// Calling the static constructor through its function pointer runs the field
				// initializers again, so reset statics get their start values back. This is why
				// the method is unsafe.
				if (type.TypeInitializer != null)
				{
					((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
				}
			}
		}

		// The app is closed and started again on the same device without network, its files kept.
		void RestartOffline(string id)
		{
			// The player is paused before its files are moved away.
			Player.Pause(true);
			string kept = m_server + "-device";
			Directory.Move(Application.persistentDataPath, kept);
			Player.Reset();
			// Reset leaves a persistent data folder behind. A non-recursive Delete succeeds only
			// if that folder is empty, and the kept files then take its place.
			Directory.Delete(Application.persistentDataPath);
			Directory.Move(kept, Application.persistentDataPath);
			// Statics and bundle registrations are redone as a new process would have them. The
			// scenes are registered again after Boot, with the network unreachable.
			NewProcess();
			m_registered.ForEach(register => register());
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			Boot();
			Scenes(id);
		}

		public override void Dispose()
		{
			UIEvents.SpinnerEvents.ProgressMessage.RemoveListener(m_message);
			UIEvents.SpinnerEvents.ShowSpinner.RemoveListener(m_show);
			UIEvents.SpinnerEvents.HideSpinner.RemoveListener(m_hide);
			// ServeGame sets the channel folder statically, so it is cleared for the next test.
			omniata.OmniataComponent.ChannelFolder = null;
			NewProcess();
			if (Directory.Exists(m_server))
			{
				// The folder exists only if a test served content.
				Directory.Delete(m_server, true);
			}
		}

		// A media of the content server: one file in its folder, listed in the channel's media.txt with its groups.
		string Media(string channel, string media, string groups, string file, byte[] bytes = null)
		{
			string folder = Path.Combine(m_server, "playclips", channel, media);
			Directory.CreateDirectory(folder);
			// The line is appended, so each call adds one entry to the channel's media.txt. The
			// entry is the media name, its groups, and the media name again.
			File.AppendAllLines(Path.Combine(m_server, "playclips", channel, "media.txt"), new[] { media + "|" + groups + "|" + media });
			string path = Path.Combine(folder, file);
			// With no bytes only the path is returned. Bundle relies on this and lets the player
			// write the bundle there.
			if (bytes != null)
			{
				File.WriteAllBytes(path, bytes);
			}
			return path;
		}

		// A bundle media, named as its media, footed by the project's AddCrcToBundle (version 1.4, build 7 unless the main bundle's
		// 1.5, build 2) with its revision. texts: name=json pairs; objects: names of m_objects the server delivers with it.
		void Bundle(string channel, string media, string groups, uint revision, string[] texts = null, string[] objects = null, string[] sprites = null, string[] scenes = null)
		{
			string path = Media(channel, media, groups, media);
			// Each text is split at its first '=', so '=' inside the JSON is kept. A repeated name
			// makes ToDictionary throw.
			Dictionary<string, byte[]> textAssets = (texts ?? new string[0]).ToDictionary(t => t.Substring(0, t.IndexOf('=')), t => Encoding.UTF8.GetBytes(t.Substring(t.IndexOf('=') + 1)));
			Player.WriteAssetBundle(path, textAssets, sprites, objects, scenes);
			// The CRC is a fixed base plus the revision. The main bundle's version 1.5, build 2
			// and revision 8 give the "1.5.2-8" the tests read from GetBundleVersionString.
			AssetBundleHeader.AddCrcToBundle(path, 0xC0FFEE00u + revision, media == "main_android" ? "1.5" : "1.4", media == "main_android" ? 2 : 7, revision.ToString());
			foreach (string name in objects ?? new string[0])
			{
				// A bundle object must first be created by Asset or Prefab under its bare file
				// name, or the lookup throws KeyNotFoundException.
				UnityEngine.Object asset = m_objects[Path.GetFileNameWithoutExtension(name)];
				m_registered.Add(() => Player.RegisterBundleObject(media, name, asset));
				// The registration runs now and is kept for RestartOffline.
				m_registered.Last()();
			}
		}

		static string Item(string id, int world, char rank, int order)
		{
			// One item as database JSON. Its Name equals its ID and its Weight is fixed at 1. For
			// example, Item("CVAW2001", 2, 'B', 5) gives world 2, rank "B" and UIOrder 5.
			return "{\"ID\":\"" + id + "\",\"Name\":\"" + id + "\",\"World\":" + world + ",\"Rank\":\"" + rank + "\",\"Weight\":1,\"UIOrder\":" + order + "}";
		}

		static string Items(string vehicles, string weapons, string outfits)
		{
			// Each argument is a comma-joined list of Item strings. An empty string gives an empty
			// array.
			return "{\"Vehicles\":[" + vehicles + "],\"Weapons\":[" + weapons + "],\"Outfits\":[" + outfits + "]}";
		}

		T Asset<T>(string name) where T : ScriptableObject
		{
			// The instance is recorded under its name, so a later Bundle listing that name
			// delivers exactly this object. A repeated name replaces the earlier entry.
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			m_objects[name] = asset;
			return asset;
		}

		GameObject Prefab(string name, bool gun = false)
		{
			// The player builds the prefab, and a gun prefab carries a GunController.
			GameObject prefab = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject(name);
				if (gun)
				{
					go.AddComponent<GunController>();
				}
				return go;
			});
			m_objects[name] = prefab;
			return prefab;
		}

		// The content server of a game: the shared and lite bundles and the catalogue's entry on the shared channel; the game's
		// database, scenes, main and theme bundles and its first videos on its own channel.
		void ServeGame(string id, string channelName, params string[] scenes)
		{
			// The game channel defaults to the lower-case id plus "_android", so "F0001" gives
			// "f0001_android". A test can change it by setting m_game first.
			string game = m_game ?? id.ToLower() + "_android", lower = id.ToLower();
			Directory.CreateDirectory(Path.Combine(m_server, "channels"));
			// The catalogue holds one chapter, the game's lower-case id, in the "default" download
			// group.
			File.WriteAllText(Path.Combine(m_server, "channels", "3.json"), "{\"content\":[{\"Discovery\":{\"Featured\":[],\"Chapters\":[\"" + lower + "\"],\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}}]}");
			omniata.OmniataComponent.ChannelFolder = Path.Combine(m_server, "channels");
			Player.SetPlayClipsContentFolder(Path.Combine(m_server, "playclips"));
			// Discovery metadata gives the channel name, which the first test reads back as the
			// localized influencer name.
			Media(m_shared, "discovery_metadata_" + lower, "default", "meta.json", Encoding.UTF8.GetBytes("{\"channelName\":\"" + channelName + "\",\"searchName\":\"" + id + "\",\"description\":\"\",\"gameTitle\":\"" + id + "\"}"));

			Asset<Outfit>("COAW1001");
			Asset<VehicleCustomization>("CVAW2001");
			// The common database, revision 3, holds vehicle CVAW2001 (world 2, rank B, order 5)
			// and outfit COAW1001 (world 1, rank A). Its sprites add "T" to the item IDs, so
			// GetAssetSprite("COAW1001") is named "COAW1001T".
			Bundle(m_shared, "commondb_android", "bundle_android", 3, new[] { "CommonDatabase={\"Database\":{\"Common\":" + Items(Item("CVAW2001", 2, 'B', 5), "", Item("COAW1001", 1, 'A', 1)) + "}}" },
				new[] { "COAW1001", "CVAW2001" }, new[] { "COAW1001T", "CVAW2001T" });
			Asset<VehicleCustomization>("UVAW5EXTRA");
			Prefab("UWAW5EXTRA", true);
			// The lite database, revision 4, sits in the lite group on the shared channel. Its
			// world 5 vehicle and gun are the ones a lite game starts with.
			Bundle(m_shared, "litedb_android", "bundle_lite_android", 4, new[] { "OverrideConfig={\"Database\":" + Items(Item("UVAW5EXTRA", 5, 'A', 2), Item("UWAW5EXTRA", 5, 'A', 2), "") + "}" },
				new[] { "UVAW5EXTRA", "UWAW5EXTRA" });

			Asset<VehicleCustomization>("UVDW5_" + id);
			Asset<VehicleCustomization>("UVAW1_" + id);
			Prefab("UWDW5_" + id, true);
			// The game database, revision 2, adds two unique vehicles: UVAW1 with UIOrder 0 and
			// UVDW5 with UIOrder 3. It also adds one gun and sets the ads cooldown of 30 that the
			// ad test waits out.
			Bundle(game, "gamedb_android", "bundle_android", 2, new[] { "OverrideConfig={\"Database\":{\"Unique\":" + Items(Item("UVDW5_" + id, 5, 'A', 3) + "," + Item("UVAW1_" + id, 1, 'C', 0), Item("UWDW5_" + id, 5, 'A', 1), "") + "},"
				+ "\"Global\":{\"AddsCooldown\":\"30\"}}" }, new[] { "UVDW5_" + id, "UVAW1_" + id, "UWDW5_" + id });
			// Scene paths take the form "Assets/Scenes/F0001_CutIn01.unity". Only the scenes a
			// test names get served.
			Bundle(game, "scenes2_android", "bundle_android", 5, scenes: scenes.Select(s => "Assets/Scenes/" + id + "_" + s + ".unity").ToArray());
			Asset<Outfit>("InOutfit");
			// The mixer has music and gameplay groups and the "Gameplay" and "Pause" snapshots.
			// The first test finds all of them in AppSettings.
			m_objects["MainMixer"] = new AudioMixer("MainMixer", new[] { "Master/Gameplay", "Master/Music" }, new[] { "Gameplay", "Pause" });
			Bundle(game, "main_android", "bundle_android", 8, objects: new[] { "InOutfit", "MainMixer" }, sprites: new[] { "menu_play" });
			// A full game's themes are its worlds, on its channel; the lite games share the generic themes, with their backgrounds
			// and intro cutscenes, on the shared channel.
			bool full = id[0] == 'F';
			// The first letter decides a full game: "F0001" serves 6 themes, while "L0002" serves
			// 8.
			for (int n = 1; n <= (full ? 6 : 8); n++)
			{
				string theme = string.Format("theme.{0:D2}", n);
				// A full theme has the single boss bo01, and a lite theme has the six bosses
				// bolite_w1 to bolite_w6. Every theme adds a joke, a screen and a rail enemy named
				// after it, for example joke_theme.05, plus en01a.
				string[] prefabs = (full ? new[] { "enemies/bo01" } : Enumerable.Range(1, 6).Select(w => "enemies/bolite_w" + w)).Concat(new[] { "events/joke_" + theme, "events/screen_" + theme, "enemies/ra01_" + theme, "enemies/en01a" }).ToArray();
				foreach (string prefab in prefabs)
				{
					// en01a is built again for every theme and replaces its m_objects entry, so
					// each theme bundle registers its own instance.
					Prefab(Path.GetFileName(prefab));
				}
				// Object paths look like "assets/events/joke_theme.05.prefab". Bundle maps each
				// one back to the prefab built just above.
				Bundle(full ? game : m_shared, theme + "_android", full ? "bundle_android" : "bundle_lite_android", 7, objects: prefabs.Select(prefab => "assets/" + prefab + ".prefab").ToArray());
				if (!full)
				{
					Bundle(m_shared, string.Format("ui.{0:D2}_android", n), "bundle_lite_android", 7, sprites: new[] { "uibackground_left", "uibackground_right" });
					Bundle(m_shared, string.Format("cutscene.{0:D2}_android", n), "bundle_lite_android", 7, sprites: new[] { "cutscene" });
				}
			}
			// The intro video, in group session1, is 64 zero bytes. The first test checks that it
			// was copied under persistent data.
			Media(game, "clip_intro", "session1", "clip.mp4", new byte[64]);
		}

		static void Saved(Hashtable values)
		{
			// The save file carries this device's ID and GenuineCheck set to false. It is written
			// before Boot, so the game starts from these values.
			values["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			values["GenuineCheck"] = false;
			File.WriteAllText(PersistentDataTests.SaveFile, Json.jsonEncode(values));
		}

		// Scenes as the game's would be built: each records its name and carries the UI actions; the menu and the HUD carry the
		// images DynamicSprites reloads from the main bundle, the maps the buttons of levels 1 and 2, wired as in the inspector.
		void Scenes(string id)
		{
			foreach (string scene in new[] { "MainMenu", "Hud", "Lite_ProgressMap", "CutScene_Intro", id + "_ProgressMap", id + "_Level00", id + "_Level01", id + "_Level02", id + "_CutIn01", id + "_CutOut01" })
			{
				// Each builder records its scene's name in m_seen, so scene builds interleave with
				// the spinner messages in the order the player saw them.
				Player.RegisterScene(scene, () =>
				{
					m_seen.Add(scene);
					// Every scene gets an object named "UIActions", which Actions finds.
					new GameObject("UIActions").AddComponent<UIActions>();
					if (scene == "MainMenu" || scene == "Hud")
					{
						Image image = new GameObject("Button").AddComponent<Image>();
						image.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
						// The name matches the main bundle's "menu_play" sprite, which
						// DynamicSprites reloads into the image.
						image.sprite.name = "menu_play";
						DynamicSprites sprites = new GameObject("DynamicSprites").AddComponent<DynamicSprites>();
						// dynamicImages is private, so it is set by reflection, as the inspector
						// would set it.
						typeof(DynamicSprites).GetField("dynamicImages", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sprites, new[] { image });
					}
					// The scene check is part of the loop condition, so only ProgressMap scenes
					// get buttons, one each for levels 1 and 2.
					for (int level = 1; scene.EndsWith("ProgressMap") && level <= 2; level++)
					{
						LevelButton button = new GameObject("Level" + level).AddComponent<LevelButton>();
						button.buttonLevel = level;
						foreach (string state in new[] { "Locked", "Unlocked", "CurrentLevel" })
						{
							// Every state gets a macro that calls StartLevel on its button, so a
							// click starts that button's level in any state.
							button.GetComponent<ButtonStates>().States.Add(new ButtonStates.StateElement { name = state });
							HYUIMacro.Macro macro = new HYUIMacro.Macro { name = state };
							macro.actions.AddPersistentListener(button, "StartLevel");
							button.GetComponent<HYUIMacro>().Macros.Add(macro);
						}
					}
				});
			}
			Player.RegisterScene(Host.FirstScene, () =>
			{
				m_seen.Add(Host.FirstScene);
				Host.BuildFirstScene();
			});
		}

		static UIActions Actions
		{
			// GameObject.Find returns one active object named "UIActions". Each loaded scene adds
			// such an object.
			get { return GameObject.Find("UIActions").GetComponent<UIActions>(); }
		}

		static bool Await(Func<bool> cond, int frames = 1200)
		{
			// Frames run until cond holds, up to 1200 by default. The result is false if it never
			// held.
			return Player.RunUntil(cond, frames);
		}

		static bool Loaded(string scene)
		{
			return SceneManager.GetSceneByName(scene).isLoaded;
		}

		bool Shown(string scene)
		{
			// A scene counts as shown once it is loaded and the last thing seen was the spinner
			// hiding, so the whole transition has finished.
			return Await(() => Loaded(scene) && m_seen.Last() == "hide");
		}

		static string SavedValue(string key)
		{
			Hashtable saved = (Hashtable)Json.jsonDecode(File.ReadAllText(PersistentDataTests.SaveFile));
			// The value is encoded again so a table compares as JSON text, for example
			// "{\"F0001\":true}".
			return Json.jsonEncode(saved[key]);
		}

		static string[] LevelAssets()
		{
			LevelSettingsData settings = SynoRoRoot.LevelSettings.settings;
			// The boss, joke, screen and rail enemy prefabs' names, with null for a missing one.
			// The ad test expects four nulls after returning to the map.
			return new[] { settings.m_bossPrefab, settings.m_jokePrefab, settings.m_screenPrefab, settings.m_railEnemy }.Select(o => o == null ? null : o.name).ToArray();
		}

		// Boots behind the licence check and waits for the catalogue, from which a game is started, and starts it.
		void StartFromCatalogue(string id, string shownScene)
		{
			Boot();
			// Scenes are registered under the upper-case id because scene names use it
			// ("F0001_Level00"), while StartGame takes the lower-case one.
			Scenes(id.ToUpper());
			Assert.True(Await(() => DiscoveryScreen.DB.IsLoaded));
			// Only what follows StartGame is kept for the comparisons.
			m_seen.Clear();
			SynoRoRoot.StartGame(id);
			Assert.True(Shown(shownScene));
		}

		[Fact]
		public void StartingAGameLoadsItsContentAndMenuAndStartsLevel0OnAFirstRun()
		{
			ServeGame("F0001", "Ann");
			// With music turned off in the save, the mixer's MusicVolume ends at -80.
			Saved(new Hashtable { { "MusicCfg", false } });
			StartFromCatalogue("f0001", "F0001_Level00");

			Assert.Equal(new[] { "show", "Loading...", "Checking the connection...", "Downloading content...", "Downloading videos...", "Preparing the game...",
				"Loading the garage...", "Loading vehicles...", "Loading weapons...", "Loading the map...", "MainMenu", "F0001_ProgressMap", "Almost there...", "Ready!",
				"Hud", "F0001_Level00", "hide" }, m_seen);
			// Install events are left out. A first run sends one activation and one session on the
			// game's channel.
			Assert.Equal(new[] { "ACTIVATION|uandco|1|f0001_android||", "SESSION|uandco|1|f0001_android" }, Player.PlayClipsEvents.Where(e => !e.StartsWith("INSTALL")));
			Assert.Equal(new object[] { "Ann", "F0001", true, SynoRoScreenOrientation.Landscape }, new object[] { Config.GetString("Localization", "YoutuberName"), SynoRoRoot.GameID, SynoRoRoot.IsFullGame, SynoRoRoot.ScreenOrientationManager.DesiredOrientation });
			Assert.Equal(new[] { "true", "{\"F0001\":true}", "{\"F0001\":true}" }, new[] { "SharedBundle", "GameBundle", "MediaBundle" }.Select(SavedValue));
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "playclips", "f0001_android", "clip_intro", "clip.mp4")));
			LevelSettingsData settings = SynoRoRoot.LevelSettings.settings;
			Assert.Equal(new[] { m_objects["UVDW5_F0001"], ((GameObject)m_objects["UWDW5_F0001"]).GetComponent<WeaponController>(), m_objects["COAW1001"], m_objects["InOutfit"] },
				new UnityEngine.Object[] { settings.m_vehicleCustomization, settings.m_influencerWeaponPrefab, settings.m_driverOutfit, settings.m_influencerOutfit });
			Assert.Equal(new[] { "bo01", "joke_theme.05", "screen_theme.05", "ra01_theme.05" }, LevelAssets());
			Assert.True(PersistentData.IsItemUnlocked("COAW1001"));
			float music;
			AudioMixer mixer = (AudioMixer)m_objects["MainMixer"];
			Assert.Equal(new UnityEngine.Object[] { mixer, mixer, mixer.FindSnapshot("Gameplay"), mixer.FindSnapshot("Pause") }, new UnityEngine.Object[] { SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer,
				SynoRoRoot.AppSettings.m_audioGameplayGroup.audioMixer, SynoRoRoot.AppSettings.m_audioGameplaySnapshot, SynoRoRoot.AppSettings.m_audioPausedSnapshot });
			Assert.True(SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer.GetFloat("MusicVolume", out music) && music == -80);
			Assert.Equal("F0001_Level00", SceneManager.GetActiveScene().name);
			// Built from the main bundle's version 1.5, build 2 and revision 8.
			Assert.Equal("1.5.2-8", SynoRoRoot.GetBundleVersionString());
			Assert.Empty(Errors());
		}

		[Fact]
		public void OnceItsContentIsOnTheDeviceAGameStartsOffline()
		{
			ServeGame("F0001", "Ann");
			Saved(new Hashtable());
			StartFromCatalogue("f0001", "F0001_Level00");

			// The second start must do without the network and use the files kept from the first
			// run.
			RestartOffline("F0001");
			Assert.True(Await(() => DiscoveryScreen.DB.IsLoaded));
			m_seen.Clear();
			SynoRoRoot.StartGame("f0001");
			Assert.True(Shown("F0001_Level00"));
			// After "show" the flow goes straight to "Loading the garage...", with none of the
			// connection or download steps.
			Assert.Equal(new[] { "show", "Loading the garage..." }, m_seen.Take(2));
			Assert.Empty(Player.Dialogs);
			Assert.Same(m_objects["UVDW5_F0001"], SynoRoRoot.LevelSettings.settings.m_vehicleCustomization);
			Assert.Empty(Errors());
		}

		[Fact]
		public void TheItemDatabaseJoinsTheSharedAndTheGamesItems()
		{
			ServeGame("F0001", "Ann");
			// A saved CurrentLevel of 3 makes the game open on the progress map instead of
			// Level00.
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "F0001", 3.0 } } } });
			StartFromCatalogue("f0001", "F0001_ProgressMap");

			// UVDW5 has no sprite in any bundle, so it gets null. The game database's "Unique"
			// section is not kept in the config, so it reads as null.
			Assert.Equal(new object[] { 2, 'A', "COAW1001T", null, 30, null }, new object[] { DB.GetItemFromVehicles("CVAW2001").world, DB.GetItemFromWeapons("UWDW5_F0001").rank,
				DB.GetAssetSprite("COAW1001").name, DB.GetAssetSprite("UVDW5_F0001"), Config.GetInt("Global", "AddsCooldown"), Config.GetObject("Database", "Unique") });
			Assert.Throws<KeyNotFoundException>(() => DB.GetItemFromOutfits("UOAW1"));
			// Vehicles are ordered by UIOrder: UVAW1 0, UVDW5 3, CVAW2001 5. The lite vehicle is
			// absent from a full game.
			Assert.Equal(new[] { "UVAW1_F0001", "UVDW5_F0001", "CVAW2001" }, DB.VehiclesIndex.Select(item => item.ID));
			// Each shop is joined world by world, 1 to 6, with '|' between worlds. Vehicles fall
			// into worlds 1, 2 and 5, and the outfit into world 1.
			Assert.Equal(new[] { "UVAW1_F0001|CVAW2001|||UVDW5_F0001||", "COAW1001||||||" }, new[] { DB.ShopVehicles, DB.ShopOutfits }.Select(shop => string.Join("|", Enumerable.Range(1, 6).Select(world => string.Join(",", shop[world].Select(item => item.ID)))) + "|"));
			DB.Unlock("CVAW2001");
			Assert.True(DB.IsUnlocked("CVAW2001") && !DB.IsUnlocked("UVAW1_F0001"));
			Assert.Contains("CVAW2001", SavedValue("ItemsDelta"));

			// A vehicle chosen while the database reloads waits for it, then comes from the new bundle.
			HYRoot.StartCo(DB.LoadGameDB("F0001"));
			SynoRoRoot.SelectVehicle("UVAW1_F0001");
			// DBReady goes false as soon as the reload starts.
			Assert.False(DB.DBReady);
			Assert.True(Await(() => PersistentData.VehicleSelected == "UVAW1_F0001"));
			Assert.True(DB.DBReady);
			Assert.Same(m_objects["UVAW1_F0001"], SynoRoRoot.LevelSettings.settings.m_vehicleCustomization);
			Assert.Equal(new[] { m_objects["UVAW1_F0001"], null }, new[] { DB.GetAssetByID("UVAW1_F0001"), DB.GetAssetByID("UVDW5_F0001") });
			Assert.Equal("1.5.2-8", SynoRoRoot.GetBundleVersionString());
			Assert.Empty(Errors());
		}

		[Fact]
		public void TheItemDatabaseReloadsBetweenAssetLoads()
		{
			ServeGame("L0002", "Bob");
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "L0002", 1.0 } } } });
			StartFromCatalogue("l0002", "Lite_ProgressMap");

			// The reload waits for the vehicle's load, which holds the lock; the weapon's load waits for the reload.
			SynoRoRoot.SelectVehicle("UVAW5EXTRA");
			HYRoot.StartCo(DB.LoadGameDB("L0002"));
			SynoRoRoot.SelectWeapon("UWAW5EXTRA");
			// Both the reload and the weapon's load must finish, the lock included, before the
			// prefab is checked.
			Assert.True(Await(() => DB.DBReady && !CoLock.IsLocked("DBLOAD_LOCK")));
			Assert.Same(((GameObject)m_objects["UWAW5EXTRA"]).GetComponent<WeaponController>(), SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab);
			Assert.Empty(Errors());
		}

		[Fact]
		public void TheDemoStartsOnItsDemoChannelWithoutActivation()
		{
			// The shared and game channels are the same demo channel.
			m_shared = m_game = "l0002_demo";
			ServeGame("L0002", "Bob");
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			// The app config is written as an override with cheats on, the demo flag set and the
			// default game id replaced by L0002.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Configuration", "AppConfig" + Application.version), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "AppConfig.json"))
				.Replace("\"CheatsEnabled\": \"false\"", "\"CheatsEnabled\": \"true\"").Replace("\"IsDemo\": false", "\"IsDemo\": true").Replace("G0000", "L0002"));
			Saved(new Hashtable());
			Boot();
			Scenes("L0002");
			// Without a game started from the catalogue, the catalogue stays unloaded in a demo.
			Player.RunFrames(5);
			Assert.False(DiscoveryScreen.DB.IsLoaded);

			Actions.LoadDemoGame();
			Assert.True(Shown("L0002_Level00"));
			// A demo sends its session without any activation event.
			Assert.Equal(new[] { "SESSION|uandco|1|l0002_demo" }, Player.PlayClipsEvents.Where(e => !e.StartsWith("INSTALL")));
			// The influencer name is the id here, not the catalogue's channel name, and the demo
			// counts as a lite game.
			Assert.Equal(new object[] { "L0002", "L0002", false }, new object[] { Config.GetString("Localization", "YoutuberName"), SynoRoRoot.GameID, SynoRoRoot.IsFullGame });
			Assert.Same(m_objects["UVAW5EXTRA"], SynoRoRoot.LevelSettings.settings.m_vehicleCustomization);
			Assert.Empty(Errors());
		}

		[Fact]
		public void ALiteGameTakesTheSharedLiteContentAndThemesOfItsOwn()
		{
			ServeGame("L0002", "Bob", "CutOut01");
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "L0002", 1.0 } } } });
			StartFromCatalogue("l0002", "Lite_ProgressMap");

			ArrayList themes = PersistentData.ThemesConfigDelta;
			// Six distinct themes from 1 to 8, with theme 4 never used.
			Assert.Equal(6, themes.Cast<double>().Distinct().Count(theme => theme >= 1 && theme <= 8 && theme != 4));
			Assert.Equal(new object[] { 1.0, 2.0, 3.0 }, themes.GetRange(0, 3).Cast<object>());
			Assert.Equal(themes.Cast<object>(), PersistentData.ThemesPlayed.Cast<object>());
			Assert.All(BackgroundsConfig.backgroundsSprites, sprites => Assert.Equal("uibackground_left uibackground_right", sprites.leftSprite.name + " " + sprites.rightSprite.name));
			Assert.Equal(new[] { m_objects["UVAW5EXTRA"], m_objects["COAW1001"] }, new UnityEngine.Object[] { SynoRoRoot.LevelSettings.settings.m_vehicleCustomization, SynoRoRoot.LevelSettings.settings.m_driverOutfit });
			// Level 25 lies in world 5. Level 15 uses the third theme played and level 0 the
			// fifth.
			Assert.Equal(new object[] { 5, (int)(double)themes[2], (int)(double)themes[4] }, new object[] { SynoRoRoot.GetWorldByLevel(25), SynoRoRoot.GetThemeByLevel(15), SynoRoRoot.GetThemeByLevel(0) });
			m_seen.Clear();

			// The lite game serves no CutIn01 scene, so level 1 opens with the shared intro
			// cutscene.
			Player.Click(GameObject.Find("Level1"));
			Assert.True(Shown("CutScene_Intro"));
			Actions.LoadNext();
			Assert.True(Shown("L0002_Level01"));
			Assert.Equal(new[] { "bolite_w1", "joke_theme.0" + themes[0], "screen_theme.0" + themes[0], "ra01_theme.0" + themes[0] }, LevelAssets());
			// A lite game adds the world suffix to definition names, while a full game leaves them
			// as they are.
			Assert.Equal("Enemy_W1", SynoRoRoot.Loader.DecorateDefinitionName("Enemy"));
			Actions.LoadNext();
			Assert.True(Shown("L0002_CutOut01"));
			Actions.LoadNext();
			Assert.True(Shown("Lite_ProgressMap"));
			Assert.Empty(Errors());
		}

		[Fact]
		public void ALevelButtonPlaysTheIntroTheLevelAndTheOutroAndBackToTheMenu()
		{
			ServeGame("F0001", "Ann", "CutIn01", "CutOut01");
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "F0001", 1.0 } } } });
			StartFromCatalogue("f0001", "F0001_ProgressMap");
			// With CurrentLevel 1, the level 1 button shows the CurrentLevel state.
			Assert.Equal("CurrentLevel", GameObject.Find("Level1").GetComponent<ButtonStates>().State);
			m_seen.Clear();

			Player.Click(GameObject.Find("Level1"));
			Assert.True(Shown("F0001_CutIn01"));
			Actions.LoadNext();
			Assert.True(Shown("F0001_Level01"));
			Assert.Equal(new[] { "bo01", "joke_theme.01", "screen_theme.01", "ra01_theme.01" }, LevelAssets());
			Assert.Equal(new object[] { 1, "Enemy", "F0001_Level01" }, new object[] { SynoRoRoot.LastLevelPlayed, SynoRoRoot.Loader.DecorateDefinitionName("Enemy"), SceneManager.GetActiveScene().name });
			Actions.LoadNext();
			Assert.True(Shown("F0001_CutOut01"));
			Actions.LoadNext();
			Assert.True(Shown("F0001_ProgressMap"));

			// Every transition is wrapped in show and hide. Back from the outro, the menu and the
			// map are built again.
			Assert.Equal(new[] { "show", "F0001_CutIn01", "hide", "show", "Hud", "F0001_Level01", "hide", "show", "F0001_CutOut01", "hide", "show", "MainMenu", "F0001_ProgressMap", "hide" }, m_seen);
			// An ActiveLevel of -1 means no level is running once the map is back.
			Assert.Equal(-1, SynoRoRoot.Loader.ActiveLevel);
			Assert.Empty(Errors());
		}

		[Fact]
		public void ALevelReloadsAndResetsAndTheGameGoesBackToTheCatalogue()
		{
			ServeGame("F0001", "Ann");
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "F0001", 3.0 } } }, { "Vehicle", new Hashtable { { "F0001", "CVAW2001" } } } });
			StartFromCatalogue("f0001", "F0001_ProgressMap");
			Assert.Same(m_objects["CVAW2001"], SynoRoRoot.LevelSettings.settings.m_vehicleCustomization);
			m_seen.Clear();

			// On the map ReloadLevel shows nothing: m_seen starts with the Level02 load.
			Actions.ReloadLevel();
			Actions.StartLevel(2);
			Assert.True(Shown("F0001_Level02"));
			Actions.ReloadLevel();
			Assert.True(Shown("F0001_Level02"));
			Actions.ResetGame();
			Assert.True(Shown("F0001_Level00"));
			// ResetGame shows and hides the spinner once before loading Level00 again.
			Assert.Equal(new[] { "show", "Hud", "F0001_Level02", "hide", "show", "Hud", "F0001_Level02", "hide", "show", "hide", "show", "Hud", "F0001_Level00", "hide" }, m_seen);
			// The reset also returns the level to 0 and the vehicle to the game's default UVDW5.
			Assert.Equal(new object[] { 0, m_objects["UVDW5_F0001"], "UVDW5_F0001" }, new object[] { PersistentData.CurrentLevel, SynoRoRoot.LevelSettings.settings.m_vehicleCustomization, PersistentData.VehicleSelected });
			m_seen.Clear();

			Actions.LoadGameSelection();
			Assert.True(Await(() => m_seen.Contains("hide") && DiscoveryScreen.DB.IsLoaded));
			Assert.Equal(new[] { "show", "Splash", "hide" }, m_seen);
			// Back in the catalogue no game is set, the screen returns to portrait, and the
			// vehicle customization is cleared.
			Assert.Equal(new object[] { "", SynoRoScreenOrientation.Portrait, null }, new object[] { SynoRoRoot.GameID, SynoRoRoot.ScreenOrientationManager.DesiredOrientation, SynoRoRoot.LevelSettings.settings.m_vehicleCustomization });
			m_seen.Clear();
			SynoRoRoot.StartGame("f0001");
			Assert.True(Shown("F0001_Level00"));
			// Starting the same game again sends no second activation.
			Assert.Single(Player.PlayClipsEvents, e => e.StartsWith("ACTIVATION"));
			Assert.Empty(Errors());
		}

		[Fact]
		public void AnAdShowsBetweenLevelsForAFreePlayerOnceTheCooldownIsOver()
		{
			ServeGame("F0001", "Ann");
			Saved(new Hashtable { { "CurrentLevel", new Hashtable { { "F0001", 3.0 } } } });
			StartFromCatalogue("f0001", "F0001_ProgressMap");
			SponsorPay.SponsorPayPlugin fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
			// The ad plugin's results are recorded in m_seen, so play can tell whether an ad ran.
			fyber.OnBrandEngageResultReceived += result => m_seen.Add("video");
			fyber.OnInterstitialStatusCloseReceived += reason => m_seen.Add("interstitial");
			Func<string, bool> play = (ending) =>
			{
				m_seen.Clear();
				Actions.StartLevel(2);
				Assert.True(Shown("F0001_Level02"));
				if (ending == "reload")
				{
					Actions.ReloadLevel();
					// The non-short-circuit | binds tighter than &&, so this reads as shown &&
					// (video or interstitial).
					return Shown("F0001_Level02") && m_seen.Contains("video") | m_seen.Contains("interstitial");
				}
				Actions.LoadNext();
				Assert.True(Shown("F0001_ProgressMap"));
				return m_seen.Contains("video") | m_seen.Contains("interstitial");
			};

			// The first level falls inside the cooldown, so no ad is shown.
			Assert.False(play("menu"));
			// Runs 30 × 60 frames, which passes the ads cooldown of 30 that the game database
			// sets.
			Player.RunFrames(30 * 60);
			fyber.OffersAvailable = false;
			Assert.True(play("menu"));
			Assert.Contains("video", m_seen);
			Assert.Equal(new string[4], LevelAssets());
			// A reload just after an ad is still inside the cooldown.
			Assert.False(play("reload"));
			Player.RunFrames(30 * 60);
			Assert.True(play("reload"));
			Assert.Contains("interstitial", m_seen);
			Player.RunFrames(30 * 60);
			// Turning AddsEnabled off stops ads even after the cooldown has passed.
			Config.SetOverrideValues(new Hashtable { { "Global", new Hashtable { { "AddsEnabled", "false" } } } });
			Assert.False(play("menu"));
			Config.SetOverrideValues(new Hashtable());
			// A premium player gets no ads once the overrides are cleared.
			PersistentData.IsPremium = true;
			Assert.False(play("menu"));
			Assert.Empty(Errors());
		}
	}
}
