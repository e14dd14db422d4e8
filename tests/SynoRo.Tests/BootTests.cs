/*
 * Boots the game through GameTest and checks a fresh start: the root services are in place, the
 * target is 60 fps, and a refused licence check raises an update dialog whose first button opens
 * the store URL, after which a dialog shows again. A savegame written before Boot with battery
 * saving on drops the target to 30.
 */
using System.Collections;
using System.IO;
using FENVEVEX;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void BootsToTheRefusedLicenceCheckAndItsOutdatedVersionDialog()
		{
			Boot();

			Assert.True(SynoRoRoot.InitOk);
			Assert.NotNull(HYRoot.AppInfo);
			Assert.NotNull(HYRoot.MessageBox);
			Assert.NotNull(HYRoot.Ranking);
			Assert.NotNull(HYRoot.PushNotification);
			Assert.NotNull(HYRoot.AppShare);

			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal("Update needed", Player.Dialogs[0].Title);
			Assert.False(HYRoot.AppInfo.IsGenuine);

			Player.PressDialogButton(0);
			Player.RunFrames(5);
			Assert.Contains(Config.GetString(Config.platformString, "StoreUrl"), Player.OpenedUrls);
			Assert.True(Player.RunUntil(() => Player.Dialogs.Count > 0, 600));
			Assert.False(DiscoveryScreen.DB.IsLoaded);
			Assert.Empty(Errors());
		}

		[Fact]
		public void SavedBatterySettingCapsTheFrameRate()
		{
			// Written before Boot so the game finds it at start, with the DeviceID that SystemInfo
			// gives this machine.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "savegame"),
				Json.jsonEncode(new Hashtable { { "DeviceID", SystemInfo.deviceUniqueIdentifier }, { "PreserveBattery", true } }));

			Boot();
			Player.Frame();

			Assert.True(PersistentData.PreserveBattery);
			Assert.Equal(30, Application.targetFrameRate);
		}
	}
}
