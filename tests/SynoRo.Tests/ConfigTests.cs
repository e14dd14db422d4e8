using System.Collections;
using System.IO;
using FENVEVEX;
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
	}
}
