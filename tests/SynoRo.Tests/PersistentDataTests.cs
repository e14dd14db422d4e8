/*
 * Tests of saving, settings, server cheats and pause/resume, each run against the game's static
 * state as a new process would see it. NewProcess resets the static fields of five game types
 * through reflection, runs each type's static constructor again, and empties the three definition
 * managers. Restart keeps the persistent data folder aside while Player.Reset runs, puts it back,
 * then calls NewProcess and Boot, so the next boot reads only the files the last run left. The
 * tests write or edit the savegame file and the downloaded config, boot, then assert what reads
 * back. After the loop, each type's static constructor is called through its function pointer.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using FENVEVEX;
using SynoRo.Example;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	// Saved data, settings, cheats from config, pause and resume. Each test starts as a fresh process
	// would (the game's static state new, see GameTest).
	public class PersistentDataTests : GameTest
	{
		// The statics a new process of the app starts with: defaults, then their static constructor's code again.
		internal static unsafe void NewProcess()
		{
			// These five types are the only ones whose statics are reset; other static state is
			// either cleared below or left as it is.
			foreach (System.Type type in new[] { typeof(PersistentData), typeof(UserSettings), typeof(ConfigDownloader), typeof(CoLock), typeof(PurchasesManager) })
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Const fields cannot be written at all, and readonly ones are left for the
					// type initializer that runs after this loop.
					if (!field.IsLiteral && !field.IsInitOnly)
					{
						// Value types get their default through Activator.CreateInstance (0,
						// false, a zeroed struct) and references get null, as a type has before
						// its static constructor runs.
						field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
					}
				}
				((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
			}
			// Emptied here because these lists are not part of the loop above, so the next boot
			// starts with no definitions left over from the last test.
			HealthDefinitionManager.Definitions.Clear();
			WeaponDefinitionManager.Definitions.Clear();
			BulletDefinitionManager.Definitions.Clear();
		}

		// The app goes to the background, is closed and started again on the same device: its files stay.
		internal static void Restart()
		{
			// Pausing writes the save file: ASaveFromAnotherDeviceIsDiscarded reads it back
			// straight after a pause.
			Player.Pause(true);
			// A fresh name each time, so a folder left by an earlier restart is never in the way.
			string kept = Path.Combine(Path.GetTempPath(), "synoro-kept-" + Guid.NewGuid().ToString("N"));
			Directory.Move(Application.persistentDataPath, kept);
			Player.Reset();
			// A non-recursive Directory.Delete throws unless the folder exists and is empty, so
			// Reset must leave an empty folder here before the kept one takes its place.
			Directory.Delete(Application.persistentDataPath);
			Directory.Move(kept, Application.persistentDataPath);
			// The statics are reset before Boot so the boot finds nothing in memory and must load
			// from the kept files.
			NewProcess();
			Boot();
		}

		internal static string SaveFile
		{
			get { return Path.Combine(Application.persistentDataPath, "savegame"); }
		}

		static T Scene<T>(string name) where T : Component
		{
			return GameObject.Find(name).GetComponent<T>();
		}

		static float Mixer(string parameter)
		{
			float value;
			// AudioMixer.GetFloat returns false when no exposed parameter has that name, so a
			// misspelt parameter fails here and is never read as 0.
			Assert.True(SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer.GetFloat(parameter, out value));
			return value;
		}

		[Fact]
		public void SavedValuesSurviveARestart()
		{
			Boot();
			PersistentData.MusicCfg = false;
			// The id is given in lower case but read back as "L0002" below, so ids are stored in
			// upper case.
			PersistentData.UnlockGame("l0002");
			PersistentData.UnlockItem("UVAW1001");
			PersistentData.AddCoins(40, "l0002");
			PersistentData.GameActivation("l0002");
			// The same game with a different case is still one activation, so only one PlayClips
			// event and one tracked event are expected.
			PersistentData.GameActivation("L0002");
			Assert.Single(Player.PlayClipsEvents, e => e.StartsWith("ACTIVATION|"));
			Assert.Single(HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked, e => e.Key == "Chapter_Activation");

			Restart();
			// Once the restart has cleared the events, activating again sends nothing, so the
			// activation itself was saved.
			PersistentData.GameActivation("L0002");
			Assert.DoesNotContain(Player.PlayClipsEvents, e => e.StartsWith("ACTIVATION|"));

			Assert.False(PersistentData.MusicCfg);
			Assert.True(PersistentData.IsGameUnlocked("L0002"));
			Assert.True(PersistentData.IsItemUnlocked("UVAW1001"));
			Assert.False(PersistentData.IsItemUnlocked("UVAW1002"));
			// 40.0 rather than 40: after the JSON round trip the number comes back as a double.
			Assert.Equal(40.0, ((Hashtable)PersistentData.GetOnlineData()["Coins"])["L0002"]);
		}

		[Fact]
		public void TheServersTotalsFromASyncAreSavedInPlaceOfTheSentDeltas()
		{
			Boot();
			PersistentData.AddCoins(40, "l0002");
			PersistentData.AddEnemyKilled();
			PersistentData.Save();

			// The served reply repeats the sent totals: 40 coins for L0002 and 1 enemy killed.
			PersistentData.SetOnlineData(new JSonObject((Hashtable)Json.jsonDecode("{\"Coins\":{\"L0002\":40},\"EnemiesKilled\":1,\"CurrentLevel\":{},\"GamesCompleted\":{},\"Items\":[],\"ThemesPlayed\":[],\"ThemesConfig\":{}}")));
			Restart();

			// The reply's totals replace the deltas that were sent, so no coin delta is left
			// pending after the restart.
			Assert.Empty((Hashtable)PersistentData.GetOnlineData()["Coins"]);
			// Convert.ToInt32 compares the delta whatever numeric type the JSON gave; the kept
			// total is a long, hence 1L.
			Assert.Equal(new object[] { 0, 1L }, new object[] { Convert.ToInt32(PersistentData.GetOnlineData()["EnemiesKilled"]), PersistentData.EnemiesKilled });
		}

		[Fact]
		public void ASaveFromAnotherDeviceIsDiscarded()
		{
			// A save stamped with another DeviceID, with battery saving on and a game unlock
			// pending.
			File.WriteAllText(SaveFile, Json.jsonEncode(new Hashtable { { "DeviceID", "another-device" }, { "PreserveBattery", true }, { "GamesDelta", new ArrayList { "L0002" } } }));

			Boot();

			Assert.False(PersistentData.PreserveBattery);
			Assert.False(PersistentData.IsGameUnlocked("L0002"));
			// 60 and not 30 frames per second, because the discarded save's PreserveBattery was
			// not applied.
			Assert.Equal(60, Application.targetFrameRate);
			Player.Pause(true);
			Hashtable saved = (Hashtable)Json.jsonDecode(File.ReadAllText(SaveFile));
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, saved["DeviceID"]);
			// The save written on pause replaces the foreign one: it carries this device's id and
			// no pending unlocks.
			Assert.Empty((ArrayList)saved["GamesDelta"]);
		}

		[Fact]
		public void SaveWritesOnlyWhatChangedAndUnlocksSaveAtOnce()
		{
			Boot();
			Player.Pause(true);
			File.Delete(SaveFile);

			// With nothing changed since the last write, Save leaves the deleted file missing.
			PersistentData.Save();
			Assert.False(File.Exists(SaveFile));

			PersistentData.IsVip = true;
			// Setting VIP status or unlocking a game writes the file at once, with no explicit
			// Save.
			Assert.True(File.Exists(SaveFile));
			File.Delete(SaveFile);
			PersistentData.UnlockGame("F0001");
			Assert.True(File.Exists(SaveFile));
		}

		[Fact]
		public void CoinsOfEachGameStayApart()
		{
			Boot();
			string shown = null;
			// Records the text the HUD is given each time the coin total changes.
			Host.SerializedField<UIEvents.HUDEvents>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), "hudEvents").TotalCoinsChangeEv.AddListener(s => shown = s);
			Scene<UIActions>("UIActions").LoadDemoGame();
			Assert.Equal("F0001", SynoRoRoot.GameID);

			PersistentData.AddCoins(25, "l0002");
			PersistentData.AddCoins(100);
			PersistentData.AddCoins(-30);

			// 100 - 30 = 70 for the demo game F0001; the 25 coins for L0002 do not count toward
			// it.
			Assert.Equal(70, PersistentData.Coins);
			Assert.Equal("70", shown);
			Hashtable coins = (Hashtable)PersistentData.GetOnlineData()["Coins"];
			Assert.Equal(70, coins["F0001"]);
			Assert.Equal(25, coins["L0002"]);
		}

		[Fact]
		public void SettingsGoToTheMixerAndFrameRateAndComeBackAtTheNextStart()
		{
			Boot();
			UIActions settings = Scene<UIActions>("UIActions");
			settings.SetMusic(false);
			settings.SetSoundFX(false);
			settings.SetPreserveBatteryEnabled(true);
			settings.SetPlayClipsEnabled(false);
			// -80 dB is the mixer value for sound that is switched off; battery saving lowers the
			// frame rate to 30.
			Assert.Equal(-80f, Mixer("MusicVolume"));
			Assert.Equal(-80f, Mixer("SoundVolume"));
			Assert.Equal(30, Application.targetFrameRate);

			Restart();

			Assert.Equal(-80f, Mixer("MusicVolume"));
			Assert.Equal(-80f, Mixer("SoundVolume"));
			Assert.Equal(30, Application.targetFrameRate);
			Assert.False(PersistentData.PlayClipsEnabled);
			// The restart rebuilt the scene, so the UIActions object is looked up again.
			settings = Scene<UIActions>("UIActions");
			settings.SetMusic(true);
			settings.SetPreserveBatteryEnabled(false);
			Assert.Equal(0f, Mixer("MusicVolume"));
			Assert.Equal(-80f, Mixer("SoundVolume"));
			Assert.Equal(60, Application.targetFrameRate);
		}

		// A general config from the server that switches cheats on or off and sets them all against their defaults.
		static void ServeCheats(string enabled)
		{
			// Puts an AndroidShipping block before the served "Global" block by replacing its
			// opening with the block followed by that opening again. Every cheat in the block is
			// set against its default: damage and fail switches off, unlocks and demo mode on,
			// demo game L0002.
			ConfigTests.WriteDownloaded("GeneralConfig", ConfigTests.Served("GeneralConfig", "\"Global\": {", "\"AndroidShipping\": { \"CheatsEnabled\": \"" + enabled + "\", \"CheatsConfig\": { "
				+ "\"OutOfFuelEnabled\": false, \"FlippedOverEnabled\": false, \"InstantDeathTriggersEnabled\": false, \"VehicleDestroyedEnabled\": false, "
				+ "\"UnlockAllGamesEnabled\": true, \"UnlockAllLevelsEnabled\": true, \"UnlockAllItemsEnabled\": true, \"PlayerTakesDamage\": false, "
				+ "\"EnemiesTakeDamage\": false, \"IsDemo\": true, \"AutoSelectItems\": true, \"DemoGameID\": \"L0002\" } },\n\t\"Global\": {"));
		}

		[Fact]
		public void CheatsFromConfigUnlockGamesLevelsAndItems()
		{
			ServeCheats("true");

			Boot();

			Assert.True(PersistentData.IsGameUnlocked("F0003") && PersistentData.IsAnyGameUnlocked());
			Assert.True(PersistentData.IsItemUnlocked("UVAW1001"));
			// With all levels unlocked by cheat, the progress of F0003 reads 30.
			Assert.Equal(30, PersistentData.GameProgress("F0003"));
			Assert.False(UserSettings.m_playerTakesDamage || UserSettings.m_outOfFuelEnabled);
			Assert.True(UserSettings.m_isDemo);
			Assert.Equal("L0002", UserSettings.m_demoGameID);
		}

		[Fact]
		public void WithoutCheatsEnabledTheSwitchesKeepTheirDefaults()
		{
			ServeCheats("false");

			Boot();

			Assert.False(PersistentData.IsGameUnlocked("F0003") || PersistentData.IsAnyGameUnlocked());
			Assert.False(PersistentData.IsItemUnlocked("UVAW1001"));
			Assert.Equal(0, PersistentData.GameProgress("F0003"));
			Assert.True(UserSettings.m_playerTakesDamage && UserSettings.m_outOfFuelEnabled);
			Assert.False(UserSettings.m_isDemo);
			Assert.Equal("F0001", UserSettings.m_demoGameID);
		}

		[Fact]
		public void ResumingActivatesAndCountsASessionAfterTheMinimumTimeAway()
		{
			// On a device whose date separator is not '/'.
			CultureInfo culture = CultureInfo.CurrentCulture;
			// In de-DE the date separator is '.', while the save below writes its date with '/' in
			// the invariant culture, so the read must not depend on the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Resume();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		void Resume()
		{
			// Three sessions saved, the last one two hours ago, which is longer than the minimum
			// time away, so Boot counts the fourth.
			File.WriteAllText(SaveFile, Json.jsonEncode(new Hashtable { { "DeviceID", SystemInfo.deviceUniqueIdentifier }, { "Session", 3 },
				{ "SessionDT", DateTime.UtcNow.AddHours(-2).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) } }));
			Boot();
			Assert.Equal(4, PersistentData.Session);
			HYRoot.PushNotification.CreateLocalNotification("Come back", 3600f);

			Player.Pause(true);
			Player.Pause(false);
			// A pause and resume in the same moment is shorter than the default 30-minute minimum,
			// so no session is added, yet the pending notification is still cancelled.
			Assert.Equal(4, PersistentData.Session);
			Assert.Empty(Player.LocalNotifications);

			Assert.Single(Player.PlayClipsEvents, e => e.StartsWith("INSTALL|"));
			Assert.Equal(2, HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked.FindAll(e => e.Key == "om_load").Count);
			Assert.Empty(Errors());

			// With no minimum time away, the date the game saved reads back and the resume counts a session.
			ConfigTests.WriteDownloaded("GeneralConfig", ConfigTests.Served("GeneralConfig", "\"MinSessionMinutes\": \"30\"", "\"MinSessionMinutes\": \"0\""));
			Restart();
			HYRoot.PushNotification.CreateLocalNotification("Come back", 3600f);
			Player.Pause(true);
			Player.Pause(false);
			// Boot after the restart counts the fifth session and the resume the sixth.
			Assert.Equal(6, PersistentData.Session);
			Assert.Empty(Player.LocalNotifications);
			Assert.Empty(Errors());
		}

		[Fact]
		public void QuittingRemovesTheStoreObserver()
		{
			Boot();
			HYRoot.StartCo(PurchasesManager.SetUp());
			// Gives store setup up to 1200 frames to finish.
			Assert.True(Player.RunUntil(() => PurchasesManager.IsInitialize, 1200));
			Assert.Contains("PriceWithFormat", PurchasesManager.GetPurchases.GetPrices("unlock"));

			Player.Quit();

			// After Quit the store returns no prices, just "{}".
			Assert.Equal("{}", PurchasesManager.GetPurchases.GetPrices("unlock"));
			Assert.Empty(Errors());
		}
	}
}
