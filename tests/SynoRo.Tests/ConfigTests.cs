/*
 * Tests how configuration is loaded, looked up and refreshed from three sources. Shipped JSON sits
 * under the test output's Resources folder. Downloaded copies sit under
 * persistentDataPath/Configuration. Channel answers are files in a temporary folder that
 * OmniataComponent.ChannelFolder points at. Some tests call Config.StaticInit directly; others
 * Boot the game, drive frames with Player.RunUntil or RunFrames, and check through
 * PersistentDataTests.Restart what the next start reads. The localization tests build labels by
 * reflection to cover translation, fallback to English and Arabic text filled with config values.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using FENVEVEX;
using SynoRo.Example;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class ConfigTests : GameTest
	{
		/// <summary>
		/// Uses the same {"content":[...]} wrapper that Served builds; tests compare downloaded
		/// files to this exact text.
		/// </summary>
		const string Discovery = "{\"content\":[{\"Discovery\":{\"Featured\":[\"L0002\"],\"Chapters\":[\"L0002\",\"F0003\"],\"ForceValidation\":false,\"CountryCode\":\"ES\",\"DownloadGroup\":\"b\"}}]}";

		/// <summary>
		/// The GUID in "N" format makes the folder unique to each test instance, so runs never
		/// share channel files.
		/// </summary>
		readonly string m_channels = Path.Combine(Path.GetTempPath(), "synoro-channels-" + Guid.NewGuid().ToString("N"));

		public override void Dispose()
		{
			// ChannelFolder is static, so it is cleared before the folder is deleted; otherwise a
			// later test would keep reading a removed folder.
			omniata.OmniataComponent.ChannelFolder = null;
			if (Directory.Exists(m_channels))
			{
				Directory.Delete(m_channels, true);
			}
		}

		static string Downloaded(string name)
		{
			// The name is followed directly by Application.version, with no separator or
			// extension.
			return Path.Combine(Application.persistentDataPath, "Configuration", name + Application.version);
		}

		internal static void WriteDownloaded(string name, string text)
		{
			// CreateDirectory does nothing if the folder exists, so this also works before
			// StaticInit has created it.
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			File.WriteAllText(Downloaded(name), text);
		}

		// A shipped config file with some of its text replaced, as a channel serves it.
		internal static string Served(string name, params string[] replacements)
		{
			string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", name + ".json"));
			// The replacements are (old, new) pairs and need an even count. Each Replace changes
			// every occurrence, so "\"10\"" becomes "\"20\"" wherever it appears.
			for (int i = 0; i < replacements.Length; i += 2)
			{
				text = text.Replace(replacements[i], replacements[i + 1]);
			}
			// The single config object becomes the only element of the content array.
			return "{\"content\":[" + text + "]}";
		}

		// The analytics server's channels 1, 2, 3... answer these contents; null: the channel has none.
		void Channels(params string[] contents)
		{
			Directory.CreateDirectory(m_channels);
			for (int i = 0; i < contents.Length; i++)
			{
				if (contents[i] != null)
				{
					// The 1-based channel number names the file, so index 0 is written as 1.json.
					// A later call overwrites only the channels it passes.
					File.WriteAllText(Path.Combine(m_channels, (i + 1) + ".json"), contents[i]);
				}
			}
			// The folder is published only after its files are written.
			omniata.OmniataComponent.ChannelFolder = m_channels;
		}

		[Fact]
		public void LoadsTheShippedConfigsForThePlatform()
		{
			// With no downloaded files, only shipped values apply: 30 minutes and coin value 10.
			Config.StaticInit();

			Assert.Equal("AndroidShipping", Config.platformString);
			Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "Configuration")));
			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
			Assert.True(Config.GetBool(Config.platformString, "DownloadConfig"));
			Assert.Equal(10, Config.GetInt("Coins", "Value"));
		}

		[Fact]
		public void DownloadedFileInItsWrapperTakesPrecedenceOverTheShippedOne()
		{
			WriteDownloaded("GeneralConfig", "{\"content\":[{\"Global\":{\"MinSessionMinutes\":\"5\"}}]}");

			Config.StaticInit();

			Assert.Equal(5, Config.GetInt("Global", "MinSessionMinutes"));
			// Keys absent from the downloaded file read as null, so the downloaded file replaces
			// the shipped one rather than merging with it.
			Assert.Null(Config.GetObject("Global", "BinaryCheck"));
		}

		[Fact]
		public void DownloadedFileThatDoesNotDecodeFallsBackToTheShippedOne()
		{
			// The JSON is cut off mid-value, so it cannot decode.
			WriteDownloaded("GeneralConfig", "{\"Global\":{\"MinSessionMinutes\":");

			Config.StaticInit();

			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
		}

		[Fact]
		public void LookUpGoesOverrideThenDefaultsThenGeneralGameApp()
		{
			// These game and app files have no content wrapper.
			WriteDownloaded("GameConfig", "{\"Global\":{\"MinSessionMinutes\":\"7\",\"Only\":\"game\"},\"Coins\":{\"Value\":\"3\"}}");
			WriteDownloaded("AppConfig", "{\"Coins\":{\"Value\":\"4\"},\"Global\":{\"Only\":\"app\"}}");
			Config.StaticInit();

			// General wins over game (30 over 7), and game wins over app ("game" over "app", 3
			// over 4).
			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
			Assert.Equal("game", Config.GetString("Global", "Only"));
			Assert.Equal(3, Config.GetInt("Coins", "Value"));

			// A default value beats all three files.
			Config.SetDefaultValue("Coins", "Value", "8");
			Assert.Equal(8, Config.GetInt("Coins", "Value"));

			// The override beats the default (9 over 8), while sections it leaves out still come
			// from the files.
			Config.SetOverrideValues(new Hashtable { { "Coins", new Hashtable { { "Value", "9" } } } });
			Assert.Equal(9, Config.GetInt("Coins", "Value"));
			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
		}

		// A label of a screen, as the scene holds it: its text is the key, its parameters name config values.
		static LocalizedText Label(string key, string prefix = null, string configKey = null)
		{
			GameObject go = new GameObject("Label");
			// The object stays inactive while the label is set up, so the component's activation
			// callbacks see the key and parameters once SetActive(true) runs.
			go.SetActive(false);
			LocalizedText label = go.AddComponent<LocalizedText>();
			label.text = key;
			if (prefix != null)
			{
				// PrefixKey is a private nested type. Its prefix and key name a config section and
				// key, here Coins and Value.
				System.Type type = typeof(LocalizedText).GetNestedType("PrefixKey", BindingFlags.NonPublic);
				object parameter = Activator.CreateInstance(type);
				type.GetField("prefix").SetValue(parameter, prefix);
				type.GetField("key").SetValue(parameter, configKey);
				Host.SerializedField<IList>(label, "parameters").Add(parameter);
			}
			go.SetActive(true);
			return label;
		}

		[Fact]
		public void LabelsShowTheTranslationOfTheirKey()
		{
			Boot();

			Assert.Equal("This version of the game is out of date.\nPlease get the latest version from the store.", Label("_OUTDATED_VERSION_BODY").text);
			Assert.Equal("Update needed", Localization.GetString("_OUTDATED_VERSION_TITLE"));
			// An unknown key comes back as itself.
			Assert.Equal("_NOT_A_KEY", Localization.GetString("_NOT_A_KEY"));
		}

		[Fact]
		public void ALanguageWithoutItsFileFallsBackToEnglish()
		{
			// The test expects English text for French.
			Player.SetSystemLanguage(SystemLanguage.French);

			Boot();

			Assert.Equal("Update needed", Localization.GetString("_OUTDATED_VERSION_TITLE"));
		}

		[Fact]
		public void ArabicTextIsShapedAndFilledWithConfigValues()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "Arabic.txt");
			// The file is written into the output folder and deleted in finally, so other tests
			// boot without it.
			File.WriteAllText(file, "// Arabic\n_HELLO=\u0645\u0631\u062D\u0628\u0627\n_COINS=\u0644\u062F\u064A\u0643 {0} \u0642\u0637\u0639\u0629\n");
			try
			{
				Player.SetSystemLanguage(SystemLanguage.Arabic);
				Boot();

				Assert.Equal("\uFE8E\uFE92\uFEA3\uFEAE\uFEE3", Localization.GetString("_HELLO"));
				// {0} is filled with Coins.Value, which is 10 in the shipped config.
				Assert.Equal("\uFE94\uFECC\uFEC4\uFED7 10 \uFEDA\uFEF3\uFEAA\uFEDF", Label("_COINS", "Coins", "Value").text);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ChannelsContentIsWrittenWhereTheNextStartsReadIt()
		{
			// GameMinor goes from 0 to 1 and MinSessionMinutes from 30 to 5.
			string general = Served("GeneralConfig", "\"GameMinor\": \"0\"", "\"GameMinor\": \"1\"", "\"MinSessionMinutes\": \"30\"", "\"MinSessionMinutes\": \"5\"");
			// Channels 1, 2 and 3 serve general, game and discovery content.
			Channels(general, Served("GameConfig", "\"10\"", "\"20\""), Discovery);

			Boot();
			Assert.True(Player.RunUntil(() => File.Exists(Downloaded("DiscoveryConfig")), 600));
			Assert.Empty(Errors());
			Assert.Equal(general, File.ReadAllText(Downloaded("GeneralConfig")));
			// The first start still compares against the old general config, so the game config is
			// not fetched yet.
			Assert.False(File.Exists(Downloaded("GameConfig")));

			// The next start reads the new general config, whose game config version is above the installed one.
			PersistentDataTests.Restart();
			Assert.Equal(5, Config.GetInt("Global", "MinSessionMinutes"));
			// The new GameMinor 1 is above the installed version, which triggers the game config
			// download.
			Assert.True(Player.RunUntil(() => File.Exists(Downloaded("GameConfig")), 600));
			Player.RunFrames(60);
			Assert.Equal(1, PersistentData.InstalledGameMinor);

			PersistentDataTests.Restart();
			// The value 20 comes from the downloaded game config.
			Assert.Equal(20, Config.GetInt("Coins", "Value"));
			Assert.Equal(new[] { "L0002", "F0003" }, InfluencersDB.Games);
			Assert.Equal(1, PersistentData.InstalledGameMinor);
		}

		[Fact]
		public void AChannelErrorLeavesTheOldFileAndIsTriedAgain()
		{
			string old = Served("GeneralConfig", "\"MinSessionMinutes\": \"30\"", "\"MinSessionMinutes\": \"7\"");
			string general = Served("GeneralConfig", "\"MinSessionMinutes\": \"30\"", "\"MinSessionMinutes\": \"5\"");
			WriteDownloaded("GeneralConfig", old);
			WriteDownloaded("DiscoveryConfig", Discovery);
			// Channel 1 answers HTML, which is not JSON.
			Channels("<html>Bad Gateway</html>");

			Boot();
			Player.RunFrames(600);
			// The failed answer leaves the previous file untouched.
			Assert.Equal(old, File.ReadAllText(Downloaded("GeneralConfig")));

			Channels(general);
			// The test allows up to 3900 frames for the retry.
			Assert.True(Player.RunUntil(() => File.ReadAllText(Downloaded("GeneralConfig")) == general, 60 * 65));
			Player.RunFrames(600);
			// The discovery file written before the run is left unchanged.
			Assert.Equal(Discovery, File.ReadAllText(Downloaded("DiscoveryConfig")));
		}

		[Fact]
		public void DiscoveryDownloadRaisesItsFlagsOncePerPeriod()
		{
			// Only channel 3 has content.
			Channels(null, null, Discovery);
			Boot();

			HYRoot.StartCo(ConfigDownloader.DownloadDiscoveryConfig());
			Assert.True(Player.RunUntil(() => ConfigDownloader.discoveryDownloadEnd, 600));
			Assert.True(ConfigDownloader.discoveryInstall);
			InfluencersDB.LoadDiscoveryConfig();
			Assert.Equal(new[] { "L0002" }, InfluencersDB.Featured);

			// An empty content object is served on the second request.
			Channels(null, null, "{\"content\":[{}]}");
			HYRoot.StartCo(ConfigDownloader.DownloadDiscoveryConfig());
			Player.RunFrames(600);
			// The file still holds the first download, so the second request within the same
			// period wrote nothing.
			Assert.Equal(Discovery, File.ReadAllText(Downloaded("DiscoveryConfig")));
		}

		[Fact]
		public void WithoutDownloadConfigNothingIsFetchedAndDiscoveryCountsAsDone()
		{
			// An AndroidShipping section with DownloadConfig false is inserted ahead of Global.
			string general = Served("GeneralConfig", "\"Global\": {", "\"AndroidShipping\": { \"DownloadConfig\": \"false\" },\n\t\"Global\": {");
			WriteDownloaded("GeneralConfig", general);
			// The channels serve valid content, so any skipped fetch is due to the flag alone.
			Channels(Served("GeneralConfig"), Served("GameConfig"), Discovery);

			Boot();
			HYRoot.StartCo(ConfigDownloader.DownloadDiscoveryConfig());
			Player.RunFrames(600);

			// Both flags are raised even though nothing was downloaded.
			Assert.True(ConfigDownloader.discoveryDownloadEnd && ConfigDownloader.discoveryInstall);
			Assert.Equal(general, File.ReadAllText(Downloaded("GeneralConfig")));
			Assert.False(File.Exists(Downloaded("DiscoveryConfig")));
		}
	}
}
