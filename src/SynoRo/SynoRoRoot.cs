/*
 * Boots the game from a Unity root component. Awake grabs sibling components, runs each
 * subsystem's StaticInit in a fixed order and creates the ranking login, while Start applies
 * audio, orientation and battery settings. StartGame and StartDemo record a game ID and create the
 * SceneLoader through SetupGame. DoLoadGame then runs the downloads, database, bundle and menu
 * loads in sequence before restoring the selected vehicle, weapon and outfit. Selection, reset and
 * premium methods write through to PersistentData, and coroutines handle connectivity checks. Most
 * state is static and reached through MyInstance, the base class's single instance cast to this
 * type.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using SynoRo;

using FENVEVEX;

namespace SynoRo
{
[RequireComponent (typeof(FENVEVEX.Localization))]
public class SynoRoRoot : FENVEVEX.HYRoot
{
    /// <summary>
    /// Backing field for LastLevelPlayed; DoLoadGame copies PersistentData.CurrentLevel into it
    /// once the menu has loaded.
    /// </summary>
    private static int lastLevelPlayed = 0;
    public static readonly int LAST_FREEMIUM_LEVEL = 10;
    /// <summary>
    /// Static readonly fields initialise in textual order, so LAST_FREEMIUM_LEVEL is already 10
    /// here and this evaluates GetWorldByLevel(10) = (10 - 1) / 5 + 1 = 2.
    /// </summary>
    public static readonly int LAST_FREEMIUM_WORLD = GetWorldByLevel(SynoRoRoot.LAST_FREEMIUM_LEVEL);

    private void Awake()
    {
        base.Awake();

        // These components are looked up on this same GameObject, so they must be attached next to
        // it; otherwise the static properties stay null.
        AppSettings = GetComponent<AppSettings>();
        LevelSettings = GetComponent<LevelSettings>();
        playClipsSdk = GetComponent<PlayclipsSdkWrapper>();
        ScreenOrientationManager = GetComponent<ScreenOrientationManager>();

        // Static subsystems are initialised before the ranking login is created and before InitOk
        // is raised.
        FireStaticInit ();
        CreateRanking (LoginEnd);

        // Publishes the ranking type now; LoginEnd publishes it again when the login attempt
        // finishes.
        UIEvents.ConfigurationEvents.RankingConfig.Invoke(Ranking.RankingType);

        // Set last so that InitOk only reads true after every step above has run.
        InitOk = true;
       }

    private void Start()
    {
        InitAudioConfig();

        // Demo sessions keep the manager's current orientation; regular sessions start in
        // portrait, and DoLoadGame later switches to landscape.
        if( !UserSettings.m_isDemo)
        {
            ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Portrait;
        }

        SetPreserveBatteryEnabled(PersistentData.PreserveBattery);

        UIEvents.StartScreenEvents.DiscoveryStart.Invoke();
    }

    private void FireStaticInit()
    {
		// Config comes first because UserSettings.StaticInit reads its CheatsEnabled flag and
		// CheatsConfig when not running in the editor.
		FENVEVEX.Config.StaticInit ();
		UserSettings.StaticInit ();
		PersistentData.StaticInit ();
        // RequireComponent on this class guarantees the Localization component exists on the same
        // GameObject.
        FENVEVEX.Localization.StaticInit(GetComponent<FENVEVEX.Localization>());
		FENVEVEX.HYBackEnd.StaticInit ();
        FENVEVEX.HYAmazonBackEnd.StaticInit();
        PurchasesManager.StaticInit ();
		InfluencersDB.StaticInit ();
		PlayClipsManager.StaticInit ();
		DB.StaticInit ();
		ShopGame.StaticInit ();
		HealthDefinitionManager.StaticInit ();
		WeaponDefinitionManager.StaticInit ();
		BulletDefinitionManager.StaticInit ();
		FENVEVEX.Analytics.StaticInit ();
		ConfigDownloader.StaticInit ();
        FENVEVEX.HYAds.StaticInit ();
        InitPushNotification ();
        InitAppShare();
    }

	/// <summary>
	/// Calls to this method are stripped unless UNITY_EDITOR is defined. It only acts when no
	/// SceneLoader exists yet and a game ID was saved under the editorGameID preference.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void CheckEditorGameConfig()
	{
		// Check in UnityEditor to give the specific game name -> Used for debuggin on a specific game apk
		if (FENVEVEX.HYRoot.RunningInEditor && (Loader == null)) 
		{
			string EditorGameID = PlayerPrefs.GetString ("editorGameID");

			if (!string.IsNullOrEmpty (EditorGameID)) 
			{ 

				SetupGame ( EditorGameID );

				// The database and directory loads are started as two separate coroutines, so
				// unlike in DoLoadGame they do not wait for each other.
				FENVEVEX.HYRoot.StartCo(DB.LoadGameDB ( GameID ));
				FENVEVEX.HYRoot.StartCo(Loader.LoadGameDirectory ());
			}
		}
	}

    public static void SetPreserveBatteryEnabled(bool enabled)
    {
        PersistentData.PreserveBattery = enabled;
        // Preserve-battery mode caps rendering at 30 frames per second instead of 60, and the flag
        // is persisted.
        UnityEngine.Application.targetFrameRate = enabled ? 30 : 60;
    }

	void InitAudioConfig() // Init Audio Config - Player config
	{
        // Mixer levels are in decibels: 0 plays at full volume and -80 effectively mutes. Both
        // mixer groups get the same sound and music values.
        bool isSoundFxActive = PersistentData.SoundFxCfg;
        AppSettings.m_audioMusicGroup.audioMixer.SetFloat("SoundVolume", isSoundFxActive ? 0 : -80);
        AppSettings.m_genericAudioMusicGroup.audioMixer.SetFloat("SoundVolume", isSoundFxActive ? 0 : -80);

        bool isMusicActive = PersistentData.MusicCfg;
        AppSettings.m_audioMusicGroup.audioMixer.SetFloat("MusicVolume", isMusicActive ? 0 : -80);
        AppSettings.m_genericAudioMusicGroup.audioMixer.SetFloat("MusicVolume", isMusicActive ? 0 : -80);
	}

    public static AppSettings AppSettings { get; private set; }
    public static LevelSettings LevelSettings { get; private set; }
    public static SceneLoader Loader { get; private set; }
    public static PlayclipsSdkWrapper playClipsSdk { get; private set; }
    public static ScreenOrientationManager ScreenOrientationManager { get; private set; }

    public static int LastLevelPlayed
    {
        get { return lastLevelPlayed; }
        set { lastLevelPlayed = value; }
    }

    public static string PlayerID
    {
        // Uses the ranking account's ID when logged in, otherwise the device-local unique ID.
        get { return Ranking.IsLoggedIn ? Ranking.UserID : FENVEVEX.HYRoot.LocalUniqueId; } 
    }

    static void SetupGame( string ID )
    {
		// Uppercasing makes the full-game test case-insensitive: "f0001" becomes "F0001", so
		// IsFullGame is true. The ID must be non-empty because its first character is read.
		GameID = ID.ToUpper();
        IsFullGame = (GameID[0] == 'F');
        Loader = new SceneLoader();
    }

    static void LoadGame( )
    {
        HYRoot.StartCo(MyInstance.DoLoadGame());
    }

    IEnumerator DoLoadGame()
    {
        UIActions.ShowSpinner(true);

        ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Landscape;

        // Waits frame by frame until SetupGame has created the loader.
        while (Loader == null)
        {
            yield return null;
        }

        // Send Session event
        PlayClipsManager.SendSession();

        // Each step is awaited before the next, so the loads run strictly in this order and the
        // spinner moves through fixed checkpoints of 50, 75, 83, 90 and 100 percent.
        yield return StartCoroutine(PlayClipsManager.DownLoadAll());

        UIActions.SetSpinnerProgress(0.5f, FENVEVEX.Localization.GetString("_LOADING_BAR_05"));

        yield return StartCoroutine(DB.LoadGameDB(GameID));
        UIActions.SetSpinnerProgress(0.75f, FENVEVEX.Localization.GetString("_LOADING_BAR_06"));

        yield return StartCoroutine(Loader.LoadGameDirectory());
        UIActions.SetSpinnerProgress(0.83f, FENVEVEX.Localization.GetString("_LOADING_BAR_07"));

        yield return StartCoroutine(Loader.LoadMainBundle());
        UIActions.SetSpinnerProgress(0.9f, FENVEVEX.Localization.GetString("_LOADING_BAR_08"));

        yield return StartCoroutine(Loader.DoLoadMenu());
        LastLevelPlayed = PersistentData.CurrentLevel;
        UIActions.SetSpinnerProgress(1.0f, FENVEVEX.Localization.GetString("_LOADING_BAR_09"));

        yield return StartCoroutine(LoadSelectedItems());
        UIActions.SetSpinnerProgress(1.0f, FENVEVEX.Localization.GetString("_LOADING_BAR_10"));

        // A saved level of 0 means no progress, so the game goes straight into level 0 instead of
        // leaving the player on the menu.
        if (LastLevelPlayed == 0)
        {
            Loader.StartLevel(0);
        }

        // Reapplies the saved mixer levels once all loads are done.
        InitAudioConfig();
        UIActions.ShowSpinner(false);
    }

    public static void StartDemo()
    {
        UIActions.ShowSpinner(true);

        // Set the credit information to match the channel name:
        FENVEVEX.Config.SetDefaultValue("Localization", "YoutuberName", UserSettings.m_demoGameID);

        // The demo always uses the configured demo ID, so IsFullGame depends on whether that ID
        // starts with 'F'.
        SetupGame(UserSettings.m_demoGameID);
        LoadGame();

        UIActions.ShowSpinner(false);
    }

    public static void StartGame(string gameID)
    {
        // Activate the game
        PersistentData.GameActivation(gameID);

        // Set the credit information to match the channel name:
        FENVEVEX.Config.SetDefaultValue("Localization", "YoutuberName", DiscoveryScreen.DB.GetItemById(gameID).ChannelName);

        // Activation and credits are set before the loader exists. The actual loading continues in
        // DoLoadGame after this method returns.
        SetupGame(gameID);
        LoadGame();
    }

    static IEnumerator LoadSelectedItems()
    {
        // Loads the previously selected vehicle 
        string defaultVehicle = PersistentData.VehicleSelected;

        // An empty saved ID means nothing was chosen yet. A full game gets a default built from
        // its ID, for example GameID "F0001" gives "UVDW5_F0001"; any other game falls back to
        // "UVAW5EXTRA".
        if (string.IsNullOrEmpty(defaultVehicle))
        {
            defaultVehicle = IsFullGame ? "UVDW5_" + GameID : "UVAW5EXTRA";
        }

        // Each load is awaited, so vehicle, weapon and outfit are applied in sequence, and each
        // persists its ID only after loading.
        yield return HYRoot.StartCo(LoadVehicle(defaultVehicle));

        // Loads the previously selected weapon
        string defaultWeapon = PersistentData.WeaponSelected;

        if (string.IsNullOrEmpty(defaultWeapon))
        {
            defaultWeapon = IsFullGame ? "UWDW5_" + GameID : "UWAW5EXTRA"; 
        }

        yield return HYRoot.StartCo(LoadWeapon(defaultWeapon));

        // Loads the previously selected outfit (or sets and unlocks the default outfit)
        string defaultOutfit = PersistentData.OutfitSelected;

        if (string.IsNullOrEmpty(defaultOutfit))
        {
            // The fallback outfit is also unlocked, so it counts as owned once equipped.
            defaultOutfit = "COAW1001";
            PersistentData.UnlockItem(defaultOutfit);
        }

        yield return HYRoot.StartCo(LoadDriverOutfit(defaultOutfit));
    }

    public static void ResetGame()
    {
        HYRoot.StartCo(DoResetGame());
    }

    static IEnumerator DoResetGame()
    {
        // Clearing the three saved selections makes LoadSelectedItems below pick the defaults
        // again; shop gifts are reset to null.
        PersistentData.CurrentLevel = 0;

        UIActions.ShowSpinner(true);
        PersistentData.WeaponSelected = string.Empty;
        PersistentData.VehicleSelected = string.Empty;
        PersistentData.OutfitSelected = string.Empty;
        PersistentData.ShopsGifts = null;
        yield return HYRoot.StartCo(LoadSelectedItems());
        UIActions.ShowSpinner(false);

        // Level 0 starts only after the default items have finished loading.
        Loader.StartLevel(0);
    }

    public static void LoadGameSelection()
    {
        // Clearing GameID leaves no active game until StartGame or StartDemo calls SetupGame
        // again.
        GameID = string.Empty;
        Loader.LoadGameSelection();
    }

    public static void ConvertToPremium()
    {
        // The IsPremium check makes repeated calls do nothing, so the VIP coins below are granted
        // only once.
        if (!PersistentData.IsPremium)
        {
            PersistentData.IsPremium = true;

            // Unlock all games, and all worlds (handled in GetWorldById)
            foreach (var gameId in InfluencersDB.Games)
            {
                if (!PersistentData.IsGameUnlocked(gameId))
                {
                    PersistentData.UnlockGame(gameId);
                }
            }

            // Update VIP coins cheetpack won while in Freemium
            if (PersistentData.IsVip)
            {
                // Each game gets 30000 coins; for example, three games in InfluencersDB.Games
                // means 90000 coins in total.
                VipCoinsGift();
            }

            // Saved once, after all unlocks and coin grants.
            PersistentData.Save();
        }
    }

    private static void VipCoinsGift()
    {
        foreach (string gameID in InfluencersDB.Games)
        {
            PersistentData.AddCoins(30000, gameID);
        }
    }

    public static void SelectVehicle(string id)
    {
        // The equip event fires right after the load coroutine starts, without waiting for the
        // asset; the selection is persisted only when the load completes.
        HYRoot.StartCo(LoadVehicle(id));
        UIEvents.InventoryEvents.EquipVehicle.Invoke(id);
    }

    static IEnumerator LoadVehicle(string id)
    {
        yield return HYRoot.StartCo(DB.LoadAssetByID(id));
        // The as cast gives null if the loaded asset is not a VehicleCustomization, and that null
        // is stored in the level settings.
        var vCustom = DB.GetAssetByID(id) as VehicleCustomization;
        LevelSettings.settings.m_vehicleCustomization = vCustom;
        PersistentData.VehicleSelected = id;
    }

    public static void SelectWeapon (string id)
	{
        HYRoot.StartCo(LoadWeapon(id));
        UIEvents.InventoryEvents.EquipWeapon.Invoke(id);
	}

    static IEnumerator LoadWeapon(string id)
    {
        yield return HYRoot.StartCo(DB.LoadAssetByID(id));
        // The asset must be a GameObject carrying a WeaponController, since the component is read
        // from it directly.
        var weapon = DB.GetAssetByID (id) as GameObject;
        var weaponController = weapon.GetComponent<WeaponController> ();
        LevelSettings.settings.m_influencerWeaponPrefab = weaponController;
        PersistentData.WeaponSelected = id;
    }

    public static IEnumerator SelectDefaultItemsForCurrentWorld(int world)
    {
        // Each array has six entries, so world must be 0 to 5. For example, world 2 with demo ID
        // "F0001" gives weapon "UWAW3_F0001" and vehicle "UVAW3_F0001".
        string[] weaponsByDefault = new string[] { "UWAW1", "UWAW2", "UWAW3", "UWAW4", "UWAW5", "UWAW6" };
        string[] vehiclesByDefault = new string[] { "UVAW1", "UVAW2", "UVAW3", "UVAW4", "UVAW5", "UVAW6" };

        var currentWeapon = weaponsByDefault[world] + '_' + UserSettings.m_demoGameID;
        var currentVehicle = vehiclesByDefault[world] + '_' + UserSettings.m_demoGameID;

        yield return HYRoot.StartCo(LoadWeapon(currentWeapon));
        yield return HYRoot.StartCo(LoadVehicle(currentVehicle));
    }

	public static void SelectDriverOutfit (string id)
    {
        HYRoot.StartCo(LoadDriverOutfit(id));
        UIEvents.InventoryEvents.EquipOutfit.Invoke(id);
    }

    static IEnumerator LoadDriverOutfit(string id)
    {
        yield return HYRoot.StartCo(DB.LoadAssetByID(id));
        var dOutfit = DB.GetAssetByID(id) as Outfit;
        LevelSettings.settings.m_driverOutfit = dOutfit;
        PersistentData.OutfitSelected = id;
    }


    public static int GetWorldByLevel(int level)
    {
        // Level 0 maps to world 0. Otherwise level 5 gives 4 / 5 + 1 = 1, and level 6 gives 5 / 5
        // + 1 = 2.
        if (level == 0) return 0;

        // 1-5: World 1, 6-10: World 2, ......, 26-30: World 6
        return (level - 1) /5 + 1;
    }

    public static int GetThemeByLevel(int level)
    {
        int world = GetWorldByLevel(level);
        // World 0 (level 0) uses theme 5. A full game uses the world number as the theme;
        // otherwise the theme comes from PersistentData's per-world mapping.
        if (world == 0) world = 5;

        int theme;
        if (IsFullGame)
        {
            theme = world;
        }
        else
        {
            theme = PersistentData.GetThemeByWorldIndex(world);
        }

        return theme;
    }

    /// <summary>
    /// Callback passed to CreateRanking; success is ignored, and the current ranking type is
    /// republished either way.
    /// </summary>
    public void LoginEnd( bool success)
    {
        UIEvents.ConfigurationEvents.RankingConfig.Invoke(Ranking.RankingType);
    }

    public static string GetGameVersionString()
    {        
        // Produces "BuildVersion_BuildRevision - Major.Minor" followed directly by the country
        // code, with no separator before it.
        return (Config.GetString( Config.platformString, "BuildVersion" ) + "_" + Config.GetString( Config.platformString, "BuildRevision" ) +" - "+  PersistentData.InstalledGameMajor + "." + PersistentData.InstalledGameMinor  + InfluencersDB.CountryCode);
    }

    public static string GetBundleVersionString()
    {
        return DB.dbVersion + "-" + DB.dbRevision;
    }

    public static bool IsFullGame { get; private set; }

    public static string GameID { get; private set; }

    public static bool InitOk { get; private set; }

	public static IEnumerator CheckInternet()
	{
        // Waits at most three one-second intervals and stops early once the network is reachable.
        // It does not report whether a connection was found.
        int countDo = 0;
        while (countDo < 3) 
		{ 
			if (Application.internetReachability == NetworkReachability.NotReachable) 
			{ 
				yield return new WaitForSeconds(1); 
			} 
			else 
			{ 
				break; 
			} 
            countDo++;
        }
    }

	public static IEnumerator CheckForceInternet()
	{
		// Loops until the network is reachable. Each pass shows the check message box, waits for
		// it to be dismissed, then waits three seconds before testing again.
		while (Application.internetReachability == NetworkReachability.NotReachable) 
		{ 
			yield return HYRoot.StartCo(HYRoot.MessageBox.Show( FENVEVEX.Localization.GetString( "_NETWORK_CHECK_TITLE" ) , 
				FENVEVEX.Localization.GetString( "_NETWORK_CHECK_BODY" ) ,
				new string[] { FENVEVEX.Localization.GetString( "_NETWORK_CHECK_BUTTON" )} )); 
			yield return new WaitForSeconds(3); 
		} 
	}

	public static IEnumerator CoSlowConnectionCheck()
	{
		// Never ends on its own. Every 50 seconds it forces a connectivity check, and after three
		// checks (at least 150 seconds) it shows the timeout message and starts over, so the
		// caller must stop it.
		while (true)
		{
			for (int count = 0; count < 3; ++count)
		    {
				yield return new WaitForSeconds (50f);
				yield return HYRoot.StartCo(CheckForceInternet());
			}
				
			yield return HYRoot.StartCo(HYRoot.MessageBox.Show( FENVEVEX.Localization.GetString( "_NETWORK_CHECK_TITLE" ) , 
				FENVEVEX.Localization.GetString( "_NETWORK_TIMEOUT_BODY" ) , 
				new string[] { FENVEVEX.Localization.GetString( "_NETWORK_CHECK_BUTTON" )} )); 
		}
	}



    void OnApplicationPause( bool pauseStatus )
    {
        // Progress is saved when the app goes to the background. On resume the session is checked
        // and the activation steps run, and only then does the base class handle the pause.
        if( pauseStatus )
        {
            PersistentData.Save();
        }
        else
        {
            PersistentData.CheckSession();
            DoActivationProcess(); 
        }

        base.OnApplicationPause( pauseStatus );
    }

    private void DoActivationProcess()
    {  
        // Send Install Event ?
        if (PersistentData.InstallSent == false)
        {
            // The InstallSent flag means the install event goes out only once per saved profile.
            PlayClipsManager.SendInstall();
            PersistentData.InstallSent = true;
        }

        // Every resume tracks a load and clears pending local notifications.
        FENVEVEX.Analytics.TrackLoad();

        // Cancel Notifications
        HYRoot.PushNotification.CancelAllLocalNotifications();
    }

    public static SynoRoRoot MyInstance
    {
        get
        {
            // Null if the base instance is missing or is not a SynoRoRoot.
            return FENVEVEX.HYRoot.m_Instance as SynoRoRoot;
        }
    }

    private void OnApplicationQuit()
    {
        PurchasesManager.Destroy();
    }
}
}
