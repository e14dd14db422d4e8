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
		static void WriteDownloaded(string name, string text)
		{
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Configuration"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Configuration", name + Application.version), text);
		}

		[Fact]
		public void LoadsTheShippedConfigsForThePlatform()
		{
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
			Assert.Null(Config.GetObject("Global", "BinaryCheck"));
		}

		[Fact]
		public void DownloadedFileThatDoesNotDecodeFallsBackToTheShippedOne()
		{
			WriteDownloaded("GeneralConfig", "{\"Global\":{\"MinSessionMinutes\":");

			Config.StaticInit();

			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
		}

		[Fact]
		public void LookUpGoesOverrideThenDefaultsThenGeneralGameApp()
		{
			WriteDownloaded("GameConfig", "{\"Global\":{\"MinSessionMinutes\":\"7\",\"Only\":\"game\"},\"Coins\":{\"Value\":\"3\"}}");
			WriteDownloaded("AppConfig", "{\"Coins\":{\"Value\":\"4\"},\"Global\":{\"Only\":\"app\"}}");
			Config.StaticInit();

			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
			Assert.Equal("game", Config.GetString("Global", "Only"));
			Assert.Equal(3, Config.GetInt("Coins", "Value"));

			Config.SetDefaultValue("Coins", "Value", "8");
			Assert.Equal(8, Config.GetInt("Coins", "Value"));

			Config.SetOverrideValues(new Hashtable { { "Coins", new Hashtable { { "Value", "9" } } } });
			Assert.Equal(9, Config.GetInt("Coins", "Value"));
			Assert.Equal(30, Config.GetInt("Global", "MinSessionMinutes"));
		}

		// A label of a screen, as the scene holds it: its text is the key, its parameters name config values.
		static LocalizedText Label(string key, string prefix = null, string configKey = null)
		{
			GameObject go = new GameObject("Label");
			go.SetActive(false);
			LocalizedText label = go.AddComponent<LocalizedText>();
			label.text = key;
			if (prefix != null)
			{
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
			Assert.Equal("_NOT_A_KEY", Localization.GetString("_NOT_A_KEY"));
		}

		[Fact]
		public void ALanguageWithoutItsFileFallsBackToEnglish()
		{
			Player.SetSystemLanguage(SystemLanguage.French);

			Boot();

			Assert.Equal("Update needed", Localization.GetString("_OUTDATED_VERSION_TITLE"));
		}

		[Fact]
		public void ArabicTextIsShapedAndFilledWithConfigValues()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "Arabic.txt");
			File.WriteAllText(file, "// Arabic\n_HELLO=\u0645\u0631\u062D\u0628\u0627\n_COINS=\u0644\u062F\u064A\u0643 {0} \u0642\u0637\u0639\u0629\n");
			try
			{
				Player.SetSystemLanguage(SystemLanguage.Arabic);
				Boot();

				Assert.Equal("\uFE8E\uFE92\uFEA3\uFEAE\uFEE3", Localization.GetString("_HELLO"));
				Assert.Equal("\uFE94\uFECC\uFEC4\uFED7 10 \uFEDA\uFEF3\uFEAA\uFEDF", Label("_COINS", "Coins", "Value").text);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
