/// <summary>
/// Influencers database. This class load all important settings to play the game: games, featured and countrycode.
/// </summary>

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FENVEVEX;

namespace SynoRo
{
	/// <summary>
	/// Holds the featured and chapter ids, the country code and the download group parsed from the
	/// discovery config. StaticInit must run before LoadDiscoveryConfig, because that method clears
	/// lists that only StaticInit creates.
	/// </summary>
	public static class InfluencersDB
	{	
		static string countryCode;
		static List<string> featured;
		static List<string> games;
		static string downloadGroup;
		static string DISCOVERYCONFIG = "DiscoveryConfig";

		public static bool forceValidation = false;

		/// <summary>
		/// Statics initializer.
		/// </summary>
		public static void StaticInit()
		{
			InfluencersDB.featured = new List<string>();
			InfluencersDB.games = new List<string>();
			InfluencersDB.LoadDiscoveryConfig();
		}

		/// <summary>
		/// Discovery setup. This method setup previous purchases, download the lastest configuration and initializa the DB, this DB is used to populate the slider games list. 
		/// </summary>
		public static IEnumerator DiscoverySetup()
		{
			if (PersistentData.GenuineCheck)
			{
				// The genuine check runs once, and the flag is cleared only after the check
				// returns. If the check never returns, the flag stays set.
				yield return HYRoot.StartCo(InfluencersDB.CheckAppAuthenticity());
				PersistentData.GenuineCheck = false;
			}
			// Previous purchases. This is necessary only in case of first BellaRel launch
			HYRoot.StartCo(PurchasesManager.SetUp());
			// Check tutorial players
			if (!PersistentData.IsAnyGameUnlocked ())
			{
				// A player with no unlocked game is never asked to restore purchases.
				PersistentData.AskGamesRestore = false;
			}
			if (PersistentData.AskGamesRestore)
			{
				// Cleared before the dialog is shown, so the restore prompt appears at most once
				// even if the flow is interrupted.
				PersistentData.AskGamesRestore = false;
				string title = Localization.GetString("_RESTORE_TITLE_INFO");
				string body = Localization.GetString("_RESTORE_BODY_INFO");
				string buttonLabel = Localization.GetString("_RESTORE_BUTTON_OK");
				yield return HYRoot.StartCo(HYRoot.MessageBox.Show(title, body, new string[] { buttonLabel }));
				yield return HYRoot.StartCo(PurchasesManager.RestoreGames());
				if (PersistentData.IsVip)
				{
					SynoRoRoot.ConvertToPremium();
				}
			}
			
			// The config download is attempted only when the network is reachable, and the loop
			// then waits until the downloader reports that it has finished.
			yield return HYRoot.StartCo(SynoRoRoot.CheckInternet());
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				yield return HYRoot.StartCo(ConfigDownloader.DownloadDiscoveryConfig());
				while (!ConfigDownloader.discoveryDownloadEnd)
				{
					yield return null;
				}
			}
			
			// The config is reloaded only when the downloader installed a new file. Otherwise the
			// data from StaticInit stays as it is.
			if (ConfigDownloader.discoveryInstall)
			{
				InfluencersDB.LoadDiscoveryConfig();
			}
			
			DiscoveryScreen.DB.LoadItems();
		}


		/// <summary>
		/// Loads the discovery config. This method loads the Discovery Config file
		/// </summary>
		public static void LoadDiscoveryConfig()
		{
			// The downloaded copy carries the app version in its name, so a file from another app
			// version is never read, and the bundled resource is used as a fallback.
			string configFile = Config.GetString("Config", "Directory") + "/" + DISCOVERYCONFIG;
			string versionedConfigFile = configFile + Application.version;
			
			Hashtable jso = null;
			string echo;
			bool success = false;
			
			featured.Clear();
			games.Clear();
			
			// Try to read versioned config file first (downloaded...)
			if (FileSystem.Exist (versionedConfigFile) && FileSystem.ReadTextFile(versionedConfigFile, out echo))
			{
				jso = Json.jsonDecode(echo) as Hashtable;
				success = Json.lastDecodeSuccessful();
			}

			if (!success && FileSystem.ReadResourcesTextFile(configFile, out echo))
			{
				jso = Json.jsonDecode(echo) as Hashtable;
				success = Json.lastDecodeSuccessful();
			}

			// If neither file decodes, jso is null here and this line throws. Web-delivered
			// configs wrap the real object as the first element of a "content" array.
			if (jso[ "content" ] != null) // web settings
			{
				ArrayList array = jso[ "content" ] as ArrayList;
				jso = array[ 0 ] as Hashtable;
			}

			if (jso[ "Discovery"] != null)
			{
				JSonObject jsonRoot = new JSonObject(jso[ "Discovery"] as Hashtable);

				JSonArray featuredArray = jsonRoot.GetJSA("Featured");
				JSonArray gamesArray = jsonRoot.GetJSA("Chapters");
				forceValidation = jsonRoot.GetBool("ForceValidation");
				countryCode = jsonRoot.GetString("CountryCode");
				downloadGroup = jsonRoot.GetString("DownloadGroup");

				// Both arrays are assumed present whenever "Discovery" exists.
				for (int i = 0; i < featuredArray.Count(); ++i)
				{
					featured.Add(featuredArray.GetString(i));
				}

				for (int i = 0; i < gamesArray.Count(); ++i)
				{
					games.Add(gamesArray.GetString(i));
				}
			}

			UIEvents.ConfigurationEvents.VersionString.Invoke( SynoRoRoot.GetGameVersionString() );
		}
		public static IEnumerator CheckAppAuthenticity()
		{
			yield return HYRoot.StartCo(SynoRoRoot.CheckForceInternet());
			
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				yield return HYRoot.StartCo(HYRoot.AppInfo.CheckAppAuthenticity());
				
				// CHECK APP VERSION
				if (!HYRoot.IsTestBuild)
				{
					if (!HYRoot.AppInfo.IsGenuine && Config.GetBool("Global", "BinaryCheck"))
					{
						// This loop never ends, so a non-genuine release build stays on this
						// dialog. Button 0 opens the store page, and the 3 second wait gives it
						// time to open before the dialog shows again.
						while (true)
						{
							int opt = -1;
							yield return HYRoot.StartCo(HYRoot.MessageBox.Show(Localization.GetString("_OUTDATED_VERSION_TITLE"), Localization.GetString("_OUTDATED_VERSION_BODY"), new string[] { Localization.GetString("_OUTDATED_VERSION_BUTTON") }));
							opt = HYRoot.MessageBox.ButtonPressed;
							if (opt == 0)
							{
								string url = Config.GetString(Config.platformString, "StoreUrl");
								Application.OpenURL(url);
							}
							yield return new WaitForSeconds(3f);
						}
					}
				}
				else if (!HYRoot.AppInfo.IsGenuine)// Testing/Internal Releases
				{
					yield return HYRoot.StartCo(HYRoot.MessageBox.Show("Test Version", "Application not genuine", new string[] { "Continue" }));
				}
			}
		}
		/// <summary>
		/// Gets the featured. This method returns featured list
		/// </summary>
		/// <value>The featured.</value>
		public static string[] Featured
		{
			get 
			{
				// Returns a copy, so callers cannot change the stored list.
				string[] array = new string[featured.Count];
				for (int i = 0; i < featured.Count; ++i)
				{
					array[i] = featured[i];
				}
				return array;
			}
		}
		
		/// <summary>
		/// Gets the games. This method returns games' list
		/// </summary>
		/// <value>The games.</value>
		public static string[] Games
		{
			get 
			{ 
				return games.ToArray();
			}
		}

		/// <summary>
		/// Gets the country code. This method returns the country code. The game use this code to track features
		/// </summary>
		/// <value>The country code.</value>
		public static string CountryCode
		{ 
			get 
			{
				return countryCode;
			}
		}

		public static string DownloadGroup
		{ 
			get 
			{
				return downloadGroup;
			}
		}
	}
}
