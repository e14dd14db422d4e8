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
	public class LevelFlowTests : GameTest
	{
		const string Shared = "channel_brinetro_android";
		readonly string m_server = Path.Combine(Path.GetTempPath(), "synoro-levels-" + Guid.NewGuid().ToString("N"));
		// What the player saw: scenes built, spinner shown/hidden and loading texts, in order.
		readonly List<string> m_seen = new List<string>();
		readonly Dictionary<string, UnityEngine.Object> m_objects = new Dictionary<string, UnityEngine.Object>();
		readonly StringEvent m_message = new StringEvent();
		readonly UnityEvent m_show = new UnityEvent(), m_hide = new UnityEvent();

		public LevelFlowTests()
		{
			PersistentDataTests.NewProcess();
			foreach (System.Type type in new[] { typeof(DB), typeof(UIActions), typeof(HYAds), typeof(SynoRoRoot) })
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
				{
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
				RuntimeHelpersRun(type);
			}
			m_message.AddListener(m_seen.Add);
			m_show.AddListener(() => m_seen.Add("show"));
			m_hide.AddListener(() => m_seen.Add("hide"));
			UIEvents.SpinnerEvents.ProgressMessage.AddListener(m_message);
			UIEvents.SpinnerEvents.ShowSpinner.AddListener(m_show);
			UIEvents.SpinnerEvents.HideSpinner.AddListener(m_hide);
		}

		static unsafe void RuntimeHelpersRun(System.Type type)
		{
			if (type.TypeInitializer != null)
			{
				((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
			}
		}

		public override void Dispose()
		{
			UIEvents.SpinnerEvents.ProgressMessage.RemoveListener(m_message);
			UIEvents.SpinnerEvents.ShowSpinner.RemoveListener(m_show);
			UIEvents.SpinnerEvents.HideSpinner.RemoveListener(m_hide);
			omniata.OmniataComponent.ChannelFolder = null;
			PersistentDataTests.NewProcess();
			if (Directory.Exists(m_server))
			{
				Directory.Delete(m_server, true);
			}
		}

		// A media of the content server: one file in its folder, listed in the channel's media.txt with its groups.
		string Media(string channel, string media, string groups, string file, byte[] bytes = null)
		{
			string folder = Path.Combine(m_server, "playclips", channel, media);
			Directory.CreateDirectory(folder);
			File.AppendAllLines(Path.Combine(m_server, "playclips", channel, "media.txt"), new[] { media + "|" + groups + "|" + media });
			string path = Path.Combine(folder, file);
			if (bytes != null)
			{
				File.WriteAllBytes(path, bytes);
			}
			return path;
		}

		// A bundle media, named as its media, footed by the project's AddCrcToBundle (version 1.4, build 7) with its revision.
		// texts: name=json pairs; objects: names of m_objects the server delivers with it; sprites and scenes by name.
		void Bundle(string channel, string media, string groups, uint revision, string[] texts = null, string[] objects = null, string[] sprites = null, string[] scenes = null)
		{
			string path = Media(channel, media, groups, media);
			Dictionary<string, byte[]> textAssets = (texts ?? new string[0]).ToDictionary(t => t.Substring(0, t.IndexOf('=')), t => Encoding.UTF8.GetBytes(t.Substring(t.IndexOf('=') + 1)));
			Player.WriteAssetBundle(path, textAssets, sprites, objects, scenes);
			AssetBundleHeader.AddCrcToBundle(path, 0xC0FFEE00u + revision, "1.4", 7, revision.ToString());
			foreach (string name in objects ?? new string[0])
			{
				Player.RegisterBundleObject(media, name, m_objects[Path.GetFileNameWithoutExtension(name)]);
			}
		}

		static string Item(string id, int world, char rank, int order)
		{
			return "{\"ID\":\"" + id + "\",\"Name\":\"" + id + "\",\"World\":" + world + ",\"Rank\":\"" + rank + "\",\"Weight\":1,\"UIOrder\":" + order + "}";
		}

		static string Items(string vehicles, string weapons, string outfits)
		{
			return "{\"Vehicles\":[" + vehicles + "],\"Weapons\":[" + weapons + "],\"Outfits\":[" + outfits + "]}";
		}

		T Asset<T>(string name) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			m_objects[name] = asset;
			return asset;
		}

		GameObject Prefab(string name, bool gun = false)
		{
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
			string game = id.ToLower() + "_android", lower = id.ToLower();
			Directory.CreateDirectory(Path.Combine(m_server, "channels"));
			File.WriteAllText(Path.Combine(m_server, "channels", "3.json"), "{\"content\":[{\"Discovery\":{\"Featured\":[],\"Chapters\":[\"" + lower + "\"],\"ForceValidation\":false,\"CountryCode\":\"\",\"DownloadGroup\":\"default\"}}]}");
			omniata.OmniataComponent.ChannelFolder = Path.Combine(m_server, "channels");
			Player.SetPlayClipsContentFolder(Path.Combine(m_server, "playclips"));
			Media(Shared, "discovery_metadata_" + lower, "default", "meta.json", Encoding.UTF8.GetBytes("{\"channelName\":\"" + channelName + "\",\"searchName\":\"" + id + "\",\"description\":\"\",\"gameTitle\":\"" + id + "\"}"));

			Asset<Outfit>("COAW1001");
			Asset<VehicleCustomization>("CVAW2001");
			Bundle(Shared, "commondb_android", "bundle_android", 3, new[] { "CommonDatabase={\"Database\":{\"Common\":" + Items(Item("CVAW2001", 2, 'B', 5), "", Item("COAW1001", 1, 'A', 1)) + "}}" },
				new[] { "COAW1001", "CVAW2001" }, new[] { "COAW1001T", "CVAW2001T" });
			Asset<VehicleCustomization>("UVAW5EXTRA");
			Prefab("UWAW5EXTRA", true);
			Bundle(Shared, "litedb_android", "bundle_lite_android", 4, new[] { "OverrideConfig={\"Database\":" + Items(Item("UVAW5EXTRA", 5, 'A', 2), Item("UWAW5EXTRA", 5, 'A', 2), "") + "}" },
				new[] { "UVAW5EXTRA", "UWAW5EXTRA" });

			Asset<VehicleCustomization>("UVDW5_" + id);
			Prefab("UWDW5_" + id, true);
			Bundle(game, "gamedb_android", "bundle_android", 2, new[] { "OverrideConfig={\"Database\":{\"Unique\":" + Items(Item("UVDW5_" + id, 5, 'A', 3) + "," + Item("UVAW1_" + id, 1, 'C', 0), Item("UWDW5_" + id, 5, 'A', 1), "") + "},"
				+ "\"Global\":{\"AddsCooldown\":\"30\"}}" }, new[] { "UVDW5_" + id, "UWDW5_" + id });
			Bundle(game, "scenes2_android", "bundle_android", 5, scenes: scenes.Select(s => "Assets/Scenes/" + id + "_" + s + ".unity").ToArray());
			Asset<Outfit>("InOutfit");
			m_objects["MainMixer"] = new AudioMixer("MainMixer", new[] { "Master/Gameplay", "Master/Music" }, new[] { "Gameplay", "Pause" });
			Bundle(game, "main_android", "bundle_android", 6, objects: new[] { "InOutfit", "MainMixer" }, sprites: new[] { "menu_play" });
			foreach (string theme in new[] { "theme.05", "theme.01" })
			{
				foreach (string prefab in new[] { "bo01", "joke_" + theme, "screen_" + theme, "ra01_" + theme, "en01a" })
				{
					Prefab(prefab);
				}
				Bundle(game, theme + "_android", "bundle_android", 7, objects: new[] { "assets/enemies/bo01.prefab", "assets/events/joke_" + theme + ".prefab", "assets/events/screen_" + theme + ".prefab", "assets/enemies/ra01_" + theme + ".prefab", "assets/enemies/en01a.prefab" });
				m_objects[theme] = m_objects["bo01"];
			}
			Media(game, "clip_intro", "session1", "clip.mp4", new byte[64]);
		}

		static void Saved(Hashtable values)
		{
			values["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			values["GenuineCheck"] = false;
			File.WriteAllText(PersistentDataTests.SaveFile, Json.jsonEncode(values));
		}

		// Scenes as the game's would be built: each records its name; the menu and the HUD carry the images DynamicSprites
		// reloads from the main bundle.
		void Scenes(string id)
		{
			foreach (string scene in new[] { "MainMenu", "Hud", "Lite_ProgressMap", "CutScene_Intro", id + "_ProgressMap", id + "_Level00", id + "_Level01", id + "_Level02", id + "_CutIn01", id + "_CutOut01" })
			{
				Player.RegisterScene(scene, () =>
				{
					m_seen.Add(scene);
					if (scene == "MainMenu" || scene == "Hud")
					{
						Image image = new GameObject("Button").AddComponent<Image>();
						image.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
						image.sprite.name = "menu_play";
						DynamicSprites sprites = new GameObject("DynamicSprites").AddComponent<DynamicSprites>();
						typeof(DynamicSprites).GetField("dynamicImages", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sprites, new[] { image });
					}
				});
			}
		}

		static bool Await(Func<bool> cond, int frames = 1200)
		{
			return Player.RunUntil(cond, frames);
		}

		static bool Loaded(string scene)
		{
			return SceneManager.GetSceneByName(scene).isLoaded;
		}

		static string SavedValue(string key)
		{
			Hashtable saved = (Hashtable)Json.jsonDecode(File.ReadAllText(PersistentDataTests.SaveFile));
			return Json.jsonEncode(saved[key]);
		}

		// Boots behind the licence check and waits for the catalogue, from which a game is started. The catalogue is set up
		// once: its end raises DiscoveryStart again, which the example's wiring would answer with a new setup (issue 6).
		void BootToCatalogue(string id)
		{
			bool setUp = false;
			Boot(() =>
			{
				UIEvents.StartScreenEvents start = Host.SerializedField<UIEvents.StartScreenEvents>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), "startScreenEvents");
				start.DiscoveryStartEv = new UnityEvent();
				start.DiscoveryStartEv.AddListener(() =>
				{
					if (!setUp)
					{
						setUp = true;
						GameObject.Find("UIActions").GetComponent<UIActions>().DiscoverySetUp();
					}
				});
			});
			Scenes(id);
			Assert.True(Await(() => DiscoveryScreen.DB.IsLoaded));
		}

		[Fact]
		public void StartingAGameLoadsItsContentAndMenuAndStartsLevel0OnAFirstRun()
		{
			ServeGame("F0001", "Ann");
			Saved(new Hashtable { { "MusicCfg", false } });
			BootToCatalogue("F0001");
			m_seen.Clear();

			SynoRoRoot.StartGame("f0001");
			Assert.True(Await(() => Loaded("F0001_Level00") && m_seen.Last() == "hide"));

			Assert.Equal(new[] { "show", "Loading...", "Checking the connection...", "Downloading content...", "Downloading videos...", "Preparing the game...",
				"Loading the garage...", "Loading vehicles...", "Loading weapons...", "Loading the map...", "MainMenu", "F0001_ProgressMap", "Almost there...", "Ready!",
				"Hud", "F0001_Level00", "hide" }, m_seen);
			Assert.Equal(new[] { "ACTIVATION|uandco|1|f0001_android||", "SESSION|uandco|1|f0001_android" }, Player.PlayClipsEvents.Where(e => !e.StartsWith("INSTALL")));
			Assert.Equal(new object[] { "Ann", "F0001", true, SynoRoScreenOrientation.Landscape }, new object[] { Config.GetString("Localization", "YoutuberName"), SynoRoRoot.GameID, SynoRoRoot.IsFullGame, SynoRoRoot.ScreenOrientationManager.DesiredOrientation });
			Assert.Equal(new[] { "true", "{\"F0001\":true}", "{\"F0001\":true}" }, new[] { "SharedBundle", "GameBundle", "MediaBundle" }.Select(SavedValue));
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "playclips", "f0001_android", "clip_intro", "clip.mp4")));
			LevelSettingsData settings = SynoRoRoot.LevelSettings.settings;
			Assert.Equal(new[] { m_objects["UVDW5_F0001"], ((GameObject)m_objects["UWDW5_F0001"]).GetComponent<WeaponController>(), m_objects["COAW1001"], m_objects["InOutfit"], m_objects["theme.05"] },
				new UnityEngine.Object[] { settings.m_vehicleCustomization, settings.m_influencerWeaponPrefab, settings.m_driverOutfit, settings.m_influencerOutfit, settings.m_bossPrefab });
			Assert.True(PersistentData.IsItemUnlocked("COAW1001"));
			float music;
			Assert.Same(m_objects["MainMixer"], SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer);
			Assert.True(SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer.GetFloat("MusicVolume", out music) && music == -80);
			Assert.Equal("F0001_Level00", SceneManager.GetActiveScene().name);
			Assert.Equal("1.4.7-7", SynoRoRoot.GetBundleVersionString());
			Assert.Empty(Errors());
		}
	}
}
