// Stand-in for the game's Android plugin class com.BrinetroGames.Plugin.PlayClips, for the members AndroidAppInfo calls (not the plugin's code).
namespace UnityEngine
{
	[JavaClass("com.BrinetroGames.Plugin.PlayClips")]
	internal sealed class PlayClipsPlugin
	{
		static readonly PlayClipsPlugin s_instance = new PlayClipsPlugin();

		public static PlayClipsPlugin instance()
		{
			return s_instance;
		}

		public void setContext(UnityPlayerActivity context)
		{
		}

		public string getUserId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public DeviceCountry getCountry()
		{
			return new DeviceCountry();
		}

		public string getOperatingSystemVersion()
		{
			return "7.1.2";
		}
	}

	internal sealed class DeviceCountry
	{
		public string getCountryIso()
		{
			return "US";
		}

		public string getOriginCountry()
		{
			return "US";
		}
	}
}
