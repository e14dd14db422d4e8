/*
 * Keeps every saved setting and progress value in one static Hashtable that is loaded from and
 * written to a JSON save file. LoadSaveGame must run first. It accepts the stored table only when
 * its DeviceID matches this device, then creates the lists and per-game tables that the accessors
 * below cast and index. Setters change the table and raise bDirty, and Save writes the file only
 * while that flag is set; a few setters call Save themselves. Per-game values live in nested
 * tables keyed by the upper-cased game ID. Counters such as coins keep a synced base plus a local
 * delta: GetOnlineData sends the delta, and SetOnlineData replaces the base with server values and
 * clears the delta.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
namespace SynoRo
{
	// Class to manage all the persistence system in the game
	public static class PersistentData
	{
        #region Constants
		// For Data format
		private const string savefile = "savegame";
		private const string DATE_TIME_FORMAT = "dd/MM/yyyy HH:mm:ss";
		private const string SHORT_DATE_TIME_FORMAT = "dd/MM/yyyy";
        private const int FORCE_GAMES_RESTORE_COUNTER = 2;
        #endregion

        #region Variables
        //The session time in minutes.
        //In the config for now.
        private static int minSessionMinutes;
		//Control if data have to be saved, then data is only saved if this variable is true and when
		// this is saved, then is set to false
		private static bool bDirty = false;
		//Table with all data that is stored in the savefile
        private static Hashtable data = new Hashtable();
        /// <summary>
        /// Dates are both written and parsed with this culture, so the separators in
        /// DATE_TIME_FORMAT come out the same on every device.
        /// </summary>
        private static CultureInfo s_cultureInfo = new CultureInfo("fr-FR");
        #endregion


        #region Properties
        public static int InstalledGameMajor {
			get { return ReadVal ("InstalledGameMajor", 0); }
			// Setters only change the in-memory table and raise bDirty; nothing reaches disk until
			// Save runs.
			set { data ["InstalledGameMajor"] = value; bDirty = true; }
		}

		public static int InstalledGameMinor {
			get { return ReadVal ("InstalledGameMinor", 0); }
			set { data ["InstalledGameMinor"] = value; bDirty = true; }
		}

		/// <summary>
		/// Only CheckSession increments this. The private setter still raises bDirty, so the next
		/// Save writes the new count.
		/// </summary>
		public static int Session {
			get { return ReadVal ("Session", 0); }
			private set { data ["Session"] = value; bDirty = true; }
		}

		public static bool MusicCfg {
			get { return ReadVal<bool>("MusicCfg", true); }
			set { data ["MusicCfg"] = value; bDirty = true; }
		}

		public static bool SoundFxCfg {
			get { return ReadVal ("SoundFxCfg", true); }
			set { data ["SoundFxCfg"] = value; bDirty = true; }
		}

        // Controls of the battery expending
        public static bool PreserveBattery
        {
            get { return ReadVal<bool>("PreserveBattery", false); }
            set { data["PreserveBattery"] = value; bDirty = true; }
        }

        public static bool PlayClipsEnabled
        {
            get { return ReadVal<bool>("PlayClipsEnabled", true); }
            set { data["PlayClipsEnabled"] = value; bDirty = true; }
        }

        public static bool LandingToolTipShowed
        {
            get { return ReadVal<bool>("LandingToolTipShowed", false); }
            set { data["LandingToolTipShowed"] = value; bDirty = true; }
        }

        public static int LandingFreespaceCheck
        {
            get { return ReadVal("LandingFreespaceCheck", 0); }
            set { data["LandingFreespaceCheck"] = value; bDirty = true; }
        }

        /// <summary>
        /// This is stored as a counter rather than a bool. A missing value reads 0 and means ask.
        /// Setting true stores 1, which is still below 2, so the game still asks. Setting false
        /// stores FORCE_GAMES_RESTORE_COUNTER, which stops the asking.
        /// </summary>
        public static bool AskGamesRestore
        {
            get {
                var askForRestore = ReadVal("AskGamesRestore", 0);
                return askForRestore < FORCE_GAMES_RESTORE_COUNTER;
            }
            set {
                if (value)
                    data["AskGamesRestore"] = 1;
                else
                    data["AskGamesRestore"] = FORCE_GAMES_RESTORE_COUNTER;
                bDirty = true;
            }
        }

        /// <summary>
        /// This mirrors AskGamesRestore on its own key: a missing value reads 0 and gives false,
        /// true stores FORCE_GAMES_RESTORE_COUNTER, and false stores 1.
        /// </summary>
        public static bool GamesRestored
        {
            get
            {
                var restored = ReadVal("RestoredGames", 0);
                return restored >= FORCE_GAMES_RESTORE_COUNTER;
            }
            set {
                if(value)
                    data["RestoredGames"] = FORCE_GAMES_RESTORE_COUNTER;
                else
                    data["RestoredGames"] = 1;
                bDirty = true;
            }
        }

        public static bool InstallSent
        {
            get { return ReadVal<bool>("InstallationSent", false); }
            set { data["InstallationSent"] = value; bDirty = true; }
        }

        public static bool IsDiscoveryDownloaded
        {
            get { return ReadVal<bool>("DiscoveryDownloaded", false); }
            set { data["DiscoveryDownloaded"] = value; bDirty = true; }
        }

        public static int RateShownLevel
        {
            get { return ReadVal("RateShownLevel", 0); }
            set { data["RateShownLevel"] = value; bDirty = true; }
        }

        public static bool GenuineCheck
        {
            get { return ReadVal<bool>("GenuineCheck", true); }//Start as true for testing
            set { data["GenuineCheck"] = value; bDirty = true; }
        }

        public static bool IsPremium
        {
            get { return ReadVal("IsPremium", false); }
            // Unlike most setters, this one saves to disk at once.
            set { data ["IsPremium"] = value; bDirty = true;  Save();}
        }

        public static bool IsVip
        {
            get { return ReadVal("IsVip", false); }
            set { data ["IsVip"] = value; bDirty = true; Save(); }
        }

        /// <summary>
        /// Appends to ItemsDelta, the local list that GetOnlineData sends. No duplicate check is
        /// made, and the item ID keeps its case. LoadSaveGame must have created the list first.
        /// </summary>
        public static void UnlockItem(string itemID)
        {
            ArrayList itemsDelta = (ArrayList)data["ItemsDelta"];
            itemsDelta.Add(itemID);
            bDirty = true;
            Save();
        }

        public static bool IsItemUnlocked (string itemID)
        {
            // The unlock-all flag wins before either list is read. Items match exactly, including
            // case, unlike games.
            if (UserSettings.m_unlockAllItemsEnabled)
                return true;

            ArrayList items = data["Items"] as ArrayList;

            foreach (string item in items)
            {
                if (item == itemID)
                    return true;
            }

            ArrayList itemsDelta = data["ItemsDelta"] as ArrayList;
            foreach (string item in itemsDelta)
            {
                if (item == itemID)
                    return true;
            }

            return false;
        }

        public static bool IsGameUnlocked(string gameID)
        {
            // UnlockGame stores upper-cased IDs, so the lookup is upper-cased too: "abc" matches a
            // stored "ABC".
            gameID = gameID.ToUpper();

            if (UserSettings.m_unlockAllGamesEnabled)
                return true;

            ArrayList games = data["Games"] as ArrayList;

            foreach(string game in games)
            {
                if (game == gameID)
                    return true;
            }

            ArrayList gamesDelta = data["GamesDelta"] as ArrayList;
            foreach (string game in gamesDelta)
            {
                if (game == gameID)
                    return true;
            }

            return false;
        }

        public static bool IsAnyGameUnlocked ()
        {
            if (UserSettings.m_unlockAllGamesEnabled)
                return true;

            return UnlockedGamesCount() > 0;
        }

        /// <summary>
        /// Counts the entries in both lists as they are, so an ID present in both lists, or added
        /// twice to GamesDelta, counts more than once. The unlock-all flag is not consulted here.
        /// </summary>
        public static int UnlockedGamesCount()
        {
            ArrayList games = data["Games"] as ArrayList;
            int count = games.Count;

            ArrayList gamesDelta = data["GamesDelta"] as ArrayList;
            count += gamesDelta.Count;

            return count;
        }

        public static void UnlockGame(string gameID)
        {
            gameID = gameID.ToUpper();
            ArrayList gamesDelta = (ArrayList)data["GamesDelta"];
            gamesDelta.Add(gameID);
            bDirty = true;
            Save();
        }

        /// <summary>
        /// Both lists are cleared in place, so other holders of the same ArrayList objects see them
        /// empty; the reassignment keeps the same object.
        /// </summary>
        public static void ResetGames()
        {
            var games = data["Games"] as ArrayList;
            games.Clear();
            data["Games"] = games;

            var gamesDelta = data["GamesDelta"] as ArrayList;
            gamesDelta.Clear();
            data["GamesDelta"] = gamesDelta;

            bDirty = true;
            Save();
        }

        /// <summary>
        /// Only the first activation of a game marks it in ActiveGames and sends the notifications;
        /// later calls find true and do nothing. The flag reaches disk only with the next Save.
        /// </summary>
        public static void GameActivation(string gameID)
        {
            bool bActivated = ReadGameVal<bool>("ActiveGames", gameID, false);
            if (!bActivated)
            {
                WriteGameVal("ActiveGames", gameID, true);
                bDirty = true;
                PlayClipsManager.SendActivation(gameID);
                OmniataEvents.TrackActivation(gameID);
            }
        }

		public static int GameProgress(string gameID)
		{
            // With unlock-all on, this returns 30 outright, whatever is stored. CurrentLevel
            // differs: it uses 30 only as the default when nothing is stored.
            if (UserSettings.m_unlockAllLevelsEnabled)
                return 30;

			return ReadGameVal("CurrentLevel", gameID, 0);
		}

        public static bool GameCompleted(string gameID)
        {
            return ReadGameVal<bool>("GameCompleted", gameID, false);
        }

        public static bool IsGameDownloaded(string gameID)
        {
            // A game counts as downloaded when either its game bundle or its media bundle is
            // marked.
            return ReadGameVal<bool>("GameBundle", gameID, false) ||
                ReadGameVal<bool>("MediaBundle", gameID, false);
        }

        /// <summary>
        /// Checks every ID in both lists, so an ID present in both is counted twice.
        /// </summary>
        public static int DownloadedGamesCount()
        {
            int count = 0;
            ArrayList games = data["Games"] as ArrayList;

            foreach (string game in games)
            {
                if (IsGameDownloaded(game))
                    ++count;
            }

            ArrayList gamesDelta = data["GamesDelta"] as ArrayList;
            foreach (string game in gamesDelta)
            {
                if (IsGameDownloaded(game))
                    ++count;
            }

            return count;
        }

        public static void ClearGameDownloadState(string gameID)
        {
            WriteGameVal<bool>("GameBundle", gameID, false);
            WriteGameVal<bool>("MediaBundle", gameID, false);

            bDirty = true;
        }

        public static ArrayList ThemesPlayed
        {
            get {
                return ReadVal<ArrayList>("ThemesPlayed", null);
            }
            set
            {
                data["ThemesPlayed"] = value;
                bDirty = true;
            }
        }

        /// <summary>
        /// Edits the ThemesPlayed list in place, since the getter returns the stored object. Each
        /// played theme is removed and re-added at the end, so the list runs from least to most
        /// recently played.
        /// </summary>
        public static void UpdateThemesPlayed(ArrayList themes)
        {
            ArrayList playedThemes = ThemesPlayed;
            foreach(var theme in themes)
            {
                if(playedThemes.Contains(theme))
                {
                    playedThemes.Remove(theme);
                }
                playedThemes.Add(theme);
            }

            // Once every generic theme has been played, the oldest NumThemesPerGame entries are
            // dropped. With 6 generic themes and 3 per game, a list reaching 6 keeps only the 3
            // newest. Only an exact match of the count triggers this.
            if (playedThemes.Count == FENVEVEX.Config.GetInt("Global", "NumGenericThemes"))
            {
                int numThemesPerGame = FENVEVEX.Config.GetInt("Global", "NumThemesPerGame");
                for (int i = 0; i < numThemesPerGame; ++i)
                    playedThemes.RemoveAt(0);
            }
            bDirty = true;
        }

        public static int CurrentLevel
		{
			// A stored level is returned even with unlock-all on; 30 is only the fallback for a
			// game with no entry.
			get {
                return ReadGameVal("CurrentLevel", 
                    (UserSettings.m_unlockAllLevelsEnabled)? 30 : 0);
            }
            set {
                WriteGameVal<int>("CurrentLevel", value);
                bDirty = true;
			}
		}

        public static bool CurrentGameCompleted
        {
            get
            {
                return ReadGameVal<bool>("GameCompleted", false);
            }
            set
            {
                WriteGameVal("GameCompleted", value);
                bDirty = true;
            }
        }

        //The global return to the player.
        public static int Coins
		{
            // The total is the synced base for the current game plus the local delta that
            // SetOnlineData has not yet replaced.
            get {
                var coins = ReadGameVal("Coins", 0);
                var coinsDelta = ReadGameVal("CoinsDelta", 0);
                return coins + coinsDelta;
            }
        }

        /// <summary>
        /// Only the delta changes, so the base from the server stays untouched until the next sync,
        /// and the HUD gets the new total as text. For example, with base 100 and delta 20,
        /// AddCoins(5) stores delta 25 and shows "125".
        /// </summary>
        public static void AddCoins(int value)
        {
            var coinsDelta = ReadGameVal("CoinsDelta", 0);
            WriteGameVal("CoinsDelta", (coinsDelta + value));
            UIEvents.HUDEvents.TotalCoinsChange.Invoke(Coins.ToString());
            bDirty = true;
        }

        /// <summary>
        /// Same delta update for a named game, without the HUD event.
        /// </summary>
        public static void AddCoins(int value, string gameId)
        {
            var coinsDelta = ReadGameVal("CoinsDelta", gameId, 0);
            WriteGameVal("CoinsDelta", gameId ,(coinsDelta + value));
            bDirty = true;
        }

        /// <summary>
        /// Sets the base for the current game and zeroes its delta.
        /// </summary>
        private static void SetCoins(int value)
		{
            WriteGameVal("Coins", value);

            WriteGameVal("CoinsDelta", 0);
			bDirty = true;
		}

		/// <summary>
		/// Both keys go through the int ReadVal overload, so the sum is computed as int and then
		/// widened to long.
		/// </summary>
		public static long EnemiesKilled
		{
			get {
                var enemiesKilled = ReadVal ("EnemiesKilled", 0);
                var enemiesKilledDelta = ReadVal ("EnemiesKilledDelta", 0);
                return enemiesKilled + enemiesKilledDelta;
			}
		}

		public static void AddEnemyKilled()
		{
            var deltaKilled = ReadVal("EnemiesKilledDelta" , 0);
            data["EnemiesKilledDelta"] = deltaKilled + 1;
			bDirty = true;
		}

		private static void SetEnemiesKilled(int value)
		{
            data["EnemiesKilled"] = value;
            data["EnemiesKilledDelta"] = 0;
			bDirty = true;
		}


        //Themes Configuration for different sections of a game.
        public static ArrayList ThemesConfig
        {
            get { return ReadGameVal<ArrayList>("ThemesConfig", null); }
            set { WriteGameVal<ArrayList>("ThemesConfig", value); bDirty = true; }
        }

        public static ArrayList ThemesConfigDelta
        {
            get { return ReadGameVal<ArrayList>("ThemesConfigDelta", null); }
            set { WriteGameVal<ArrayList>("ThemesConfigDelta", value); bDirty = true; }
        }

        public static ArrayList ShopsGifts
        {
            get { return ReadGameVal<ArrayList>("ShopsGifts", null); }
            set { WriteGameVal<ArrayList>("ShopsGifts", value); bDirty = true; }
        }

        /// <summary>
        /// The index is 1-based: world 1 reads element 0. The current game's ThemesConfig is used
        /// when present, otherwise ThemesConfigDelta. Convert.ToInt32 accepts whatever numeric type
        /// the stored element has.
        /// </summary>
        public static int GetThemeByWorldIndex(int index)
        {
            ArrayList configuration = ReadGameVal<ArrayList>("ThemesConfig", null);
            int themeIndex;
            //Get from the ThemesConfig
            if (configuration != null)
                themeIndex = Convert.ToInt32(configuration[index - 1]);
            //Get from the ThemesConfigDelta
            else
            {
                configuration = ReadGameVal<ArrayList>("ThemesConfigDelta", null);
                themeIndex = Convert.ToInt32(configuration[index - 1]);
            }

            return themeIndex;
        }

        public static string VehicleSelected
        {
            get { return ReadGameVal<string>("Vehicle", null); }
            set { WriteGameVal("Vehicle", value); bDirty = true; }
        }

        public static string WeaponSelected
        {
            get { return ReadGameVal<string>("Weapon", null); }
            set { WriteGameVal("Weapon", value); bDirty = true; }
        }

        public static string OutfitSelected
        {
            get { return ReadGameVal<string>("Outfit", null); }
            set { WriteGameVal("Outfit", value); bDirty = true; }
        }

        public static bool IsGameBundleDownloaded
        {
            get { return ReadGameVal<bool>("GameBundle", false); }
            set { WriteGameVal("GameBundle", value); bDirty = true; }
        }

        public static bool IsMediaBundleDownloaded
        {
            get { return ReadGameVal<bool>("MediaBundle", false); }
            set { WriteGameVal("MediaBundle", value); bDirty = true; }
        }

        public static bool IsSharedBundleDownloaded
        {
            get { return ReadVal<bool>("SharedBundle", false); }
            set { data["SharedBundle"] = value; bDirty = true; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Start-up entry point; it only loads the save game.
        /// </summary>
        public static void StaticInit()
		{
            // Load savegame
            LoadSaveGame();
        }
        #region SaveGame

        // Use to init all stuff and load the savegame
        public static bool LoadSaveGame()
		{
            // True only when the file existed and was read. It stays true even if the decoded
            // table is rejected below.
            bool loaded = false;
			// This is read here, so CheckSession uses 0 minutes until this method has run.
			minSessionMinutes = FENVEVEX.Config.GetInt ("Global","MinSessionMinutes");

			// Load savegame
			if (FENVEVEX.FileSystem.Exist (savefile)) {
				string text;
				loaded = FENVEVEX.FileSystem.ReadTextFile (savefile, out text);
				if (loaded)
                {
                    Hashtable storedData = FENVEVEX.Json.jsonDecode(text) as Hashtable;
                    // A save whose DeviceID differs from this device's identifier, or that does
                    // not decode to a table, is ignored and the current table is kept. The
                    // defaults below then fill in whatever is missing.
                    if (storedData != null && storedData["DeviceID"] as string == SystemInfo.deviceUniqueIdentifier)
                    {
                        data = storedData;
                    }
				}
			}

			// Missing entries get defaults. DeviceID and FirstPlayDate do not raise bDirty, while
			// the version defaults go through setters that do.
			if (null == data["DeviceID"]) {
				data["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			}

			if (null == data["FirstPlayDate"]) {
                data["FirstPlayDate"] = DateTime.UtcNow.ToString(DATE_TIME_FORMAT, s_cultureInfo);
			}

			if (null == data["InstalledGameMajor"]) {
				InstalledGameMajor = FENVEVEX.Config.GetInt("Global", "GameMajor");
			}

			if (null == data["InstalledGameMinor"]) {
				InstalledGameMinor = FENVEVEX.Config.GetInt("Global", "GameMinor");
			}

			// The lists and per-game tables must exist before use, because the accessors cast and
			// index them without null checks. Per-game tables are keyed by upper-cased game ID.
			if (((ArrayList)data["Items"]) == null) {
				data["Items"] = new ArrayList();
			}

			if (((ArrayList)data["ItemsDelta"]) == null) {
				data["ItemsDelta"] = new ArrayList();
			}

			if (((ArrayList)data["Games"]) == null) {
				data["Games"] = new ArrayList();
			}

			if (((ArrayList)data["GamesDelta"]) == null) {
				data["GamesDelta"] = new ArrayList();
			}

			if (((Hashtable)data["CurrentLevel"]) == null) {
				data["CurrentLevel"] = new Hashtable();
			}

            if (((Hashtable)data["ActiveGames"]) == null) {
                data["ActiveGames"] = new Hashtable();
            }

            if (((Hashtable)data["GameCompleted"]) == null) {
                data["GameCompleted"] = new Hashtable();
            }

            if (((Hashtable)data["Coins"]) == null) {
                data["Coins"] = new Hashtable();
            }

            if (((Hashtable)data["CoinsDelta"]) == null) {
                data["CoinsDelta"] = new Hashtable();
            }

            if (((Hashtable)data["ThemesConfig"]) == null) {
                data["ThemesConfig"] = new Hashtable();
            }

            if (((Hashtable)data["ThemesConfigDelta"]) == null) {
                data["ThemesConfigDelta"] = new Hashtable();
            }

            if (((ArrayList)data["ThemesPlayed"]) == null) {
                data["ThemesPlayed"] = new ArrayList();
            }

            if (((ArrayList)data["ThemesPlayedDelta"]) == null) {
                data["ThemesPlayedDelta"] = new ArrayList();
            }

            if (((Hashtable)data["Vehicle"]) == null) {
                data["Vehicle"] = new Hashtable();
            }

            if (((Hashtable)data["Weapon"]) == null) {
                data["Weapon"] = new Hashtable();
            }

            if (((Hashtable)data["Outfit"]) == null) {
                data["Outfit"] = new Hashtable();
            }

            if (((Hashtable)data["ShopsGifts"]) == null) {
                data["ShopsGifts"] = new Hashtable();
            }

            if (((Hashtable)data["MediaBundle"]) == null) {
                data["MediaBundle"] = new Hashtable();
            }

            if (((Hashtable)data["GameBundle"]) == null) {
                data["GameBundle"] = new Hashtable();
            }

            return loaded;
		}

        private static DateTime SavegameTime
        {
            get {
                // With no stored save time this returns now, so CheckSession starts no session
                // before the first save.
                string time = ReadVal<string>("SessionDT", string.Empty);
                if (string.IsNullOrEmpty(time))
                    return DateTime.UtcNow;
                else
                    return stringToDateTime(time);
            }
            set {
                //The datetime is stored as a string with an explicit format and the fixed culture so that
                // it is read back the same regardless of the device culture.

                //Updates the session datetime when the game is saved.
                data["SessionDT"] = value.ToString(DATE_TIME_FORMAT, s_cultureInfo);
            }

        }

        /// <summary>
        /// Writes the whole table as JSON only when something changed, then clears the flag; a call
        /// with nothing dirty does nothing.
        /// </summary>
        public static void Save()
		{
            if (bDirty)
            {
                // The time is stamped before encoding, so the file holds the time of this save.
                // The setter does not raise bDirty itself.
                SavegameTime = DateTime.UtcNow;
                FENVEVEX.FileSystem.WriteTextFile(savefile, FENVEVEX.Json.jsonEncode(data));
                bDirty = false;
            }
		}
        #endregion
        //Method designed to be call from onApplicationPause().
        public static bool CheckSession()
        {
            bool ret = false;
            // A new session starts when the last save is older than minSessionMinutes. With 30
            // minutes, a save at 10:00 and a check at 10:45, 10:30 is earlier than 10:45, so
            // Session goes up by one and true is returned.
            if (SavegameTime.AddMinutes((double)minSessionMinutes) < DateTime.UtcNow)
            {
                ++Session;
                
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Sends the local deltas for coins, kills, items, played themes and theme configs, plus
        /// the full level and completion tables. The collections are placed by reference, so later
        /// changes, including the clears in SetOnlineData, show through the returned table.
        /// </summary>
        public static Hashtable GetOnlineData ()
        {
            Hashtable onlineData = new Hashtable();

            onlineData["UserId"] = SynoRoRoot.PlayerID;
            onlineData["Coins"] = (Hashtable)data["CoinsDelta"];  
            onlineData["EnemiesKilled"] = data["EnemiesKilledDelta"];
            onlineData["CurrentLevel"] = (Hashtable)data["CurrentLevel"];
            onlineData["GamesCompleted"] = (Hashtable)data["GameCompleted"];
            onlineData["Items"] = (ArrayList)data["ItemsDelta"];
            onlineData["ThemesPlayed"] = (ArrayList)data["ThemesPlayedDelta"];
            onlineData["ThemesConfig"] = (Hashtable)data["ThemesConfigDelta"];

            return onlineData;
        }

        public static void SetOnlineData ( FENVEVEX.JSonObject onlineData )
        {
            // Server values become the new base and each delta is emptied, so Coins and the other
            // base-plus-delta reads give the server totals. Games and GamesDelta are left as they
            // are.
            data["Coins"] = onlineData.GetObject ("Coins");
            ((Hashtable)data["CoinsDelta"]).Clear ();
            data["EnemiesKilled"] = onlineData.GetInt ("EnemiesKilled");
            data["EnemiesKilledDelta"] = 0;
            ((Hashtable)data["CurrentLevel"]).Clear ();
            data["CurrentLevel"] = onlineData.GetObject ("CurrentLevel");
            ((Hashtable)data["GameCompleted"]).Clear();
            data["GameCompleted"] = onlineData.GetObject("GamesCompleted");
            data["Items"] = onlineData.GetArray ("Items");
            ((ArrayList)data["ItemsDelta"]).Clear ();
            data["ThemesPlayed"] = onlineData.GetArray("ThemesPlayed");
            ((ArrayList)data["ThemesPlayedDelta"]).Clear();
            data["ThemesConfig"] = onlineData.GetObject("ThemesConfig");
            ((Hashtable)data["ThemesConfigDelta"]).Clear();
            bDirty = true;
            Save ();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// This is a direct cast, so the stored object must already be a T or the cast throws.
        /// Calls with an int default bind to the non-generic overload below instead.
        /// </summary>
        private static T ReadVal<T>(string key, T defValue)
		{
			var read = data[key];
			return (read == null) ? defValue : (T) read;
		}

		/// <summary>
		/// Convert.ToInt32 accepts whichever numeric type the JSON decoder produced. An unboxing
		/// cast to int would reject anything not boxed as int.
		/// </summary>
		private static int ReadVal(string key, int defValue)
		{
			var read = data[key];
			
			return (read == null) ? defValue : Convert.ToInt32(read);
		}

		private static long ReadVal(string key, long defValue)
		{
			var read = data[key];
			
			return (read == null) ? defValue : Convert.ToInt64(read);
		}

        private static DateTime stringToDateTime (string str)
        {
            // The conversion uses a fixed culture, because by default the culture of the
            // device would be used and the stored format might not match it.

            DateTime date;
            // The full date-and-time form is tried first, then the date-only form. If neither
            // matches, ParseExact throws FormatException.
            if (DateTime.TryParseExact(str, DATE_TIME_FORMAT, s_cultureInfo, DateTimeStyles.None, out date))
            {
                return date;
            }
            // Backward compatibility - may occur in 1.0.0 version.
            date = DateTime.ParseExact(str, SHORT_DATE_TIME_FORMAT, s_cultureInfo);
            return date;
        }

        private static T ReadGameVal<T>(string key, T defValue)
        {
            // Keys by the current SynoRoRoot.GameID, which the called overload upper-cases.
            return ReadGameVal<T>(key, SynoRoRoot.GameID, defValue);
        }

        private static int ReadGameVal(string key, int defValue)
        {
            var dictionary = (Hashtable)data[key];
            if (dictionary == null)
            {
                return defValue;
            }

            // The current game ID is upper-cased so it matches the keys that WriteGameVal stores.
            var dictValue = dictionary[SynoRoRoot.GameID.ToUpper()];
            if (dictValue == null)
            {
                return defValue;
            }

            return Convert.ToInt32(dictValue);
        }

        private static long ReadGameVal(string key, long defValue)
        {
            var dictionary = (Hashtable)data[key];
            if (dictionary == null)
            {
                return defValue;
            }

            var dictValue = dictionary[SynoRoRoot.GameID.ToUpper()];
            if (dictValue == null)
            {
                return defValue;
            }

            return Convert.ToInt64(dictValue);
        }


        /// <summary>
        /// Returns the default when the key's table or the game's entry is missing. Otherwise it
        /// casts directly, so the entry must already be a T.
        /// </summary>
        private static T ReadGameVal<T>(string key, string gameID, T defValue)
        {
            var dictionary = (Hashtable)data[key];
            if (dictionary == null)
            {
                return defValue;
            }

            var dictValue = dictionary[gameID.ToUpper()];
            if (dictValue == null)
            {
                return defValue;
            }

            return (T)dictValue;
        }

        private static int ReadGameVal(string key, string gameID, int defValue)
        {
            var dictionary = (Hashtable)data[key];
            if (dictionary == null)
            {
                return defValue;
            }

            var dictValue = dictionary[gameID.ToUpper()];
            if (dictValue == null)
            {
                return defValue;
            }

            return Convert.ToInt32(dictValue);
        }

        private static long ReadGameVal(string key, string gameID, long defValue)
        {
            var dictionary = (Hashtable)data[key];
            if (dictionary == null)
            {
                return defValue;
            }

            var dictValue = dictionary[gameID.ToUpper()];
            if (dictValue == null)
            {
                return defValue;
            }

            return Convert.ToInt64(dictValue);
        }

        /// <summary>
        /// Upper-cases the game ID as every ReadGameVal overload does. The table for the key must
        /// already exist, which LoadSaveGame ensures for the per-game keys.
        /// </summary>
        private static void WriteGameVal<T>(string key, T value)
        {
            var dictionary = (Hashtable)data[key];
            dictionary[SynoRoRoot.GameID.ToUpper()] = value;
        }

        private static void WriteGameVal<T>(string key, string gameID, T value)
        {
            var dictionary = (Hashtable)data[key];
            dictionary[gameID.ToUpper()] = value;
        }

        /// <summary>
        /// Encodes the table as it is in memory, dirty or not, without writing the file.
        /// </summary>
        public static string GetSaveGame()
        {
            return FENVEVEX.Json.jsonEncode(data);
        }
        #endregion
    }
}
