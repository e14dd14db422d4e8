using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace SynoRo
{
    /// <summary>
    /// Drives the scene flow of one level run: optional intro, then HUD plus level, then optional
    /// outro, then the menu. The three b*Loaded flags record which step has finished, and LoadNext
    /// reads them to pick the next step.
    /// </summary>
    public class SceneLoader
    {
        private bool bIntroSceneLoaded = false;
        private bool bOutSceneLoaded = false;
        private bool bLevelLoaded = false;

        // String containing all scene paths in scene bundle
        private string[] sceneList = new string[0];

        // Unitys WWW object let the engine load scene assets from an AssetBundle
        // but the AssetBundle need to be stored until
        // the loading process is done.
        private AssetBundle themeBundle = null;
        /// <summary>
        /// Kept until UnloadBundles, because GetAllScenePaths and scene loads by name depend on
        /// this bundle staying loaded.
        /// </summary>
        private AssetBundle sceneBundle = null;
        private AssetBundle mainBundle = null;

        // Stores references to assets that do not belong to any scene but we want to keep them loaded during the execution of the level
        List<UnityEngine.Object> assetsRef = new List<UnityEngine.Object>();


        public SceneLoader()
        {
            // -1 means no level is active. ReloadLevel does nothing while it holds that value.
            ActiveLevel = -1;
        }
        
        public IEnumerator LoadGameDirectory()
        {
            // The revision check runs before the bundle file is read, on the same path that is
            // then opened.
            string Url = "file://" + PlayClipsManager.GetScenesPath();
            DB.CompareRevision(PlayClipsManager.GetScenesPath());
            WWW www = new WWW(Url);

            yield return www;
            // If the bundle fails to load, sceneList stays empty, so HasOutScene is false and, in
            // the full game, HasIntroScene is false too.
            if(www.assetBundle != null)
            {
                sceneBundle = www.assetBundle;
                sceneList = sceneBundle.GetAllScenePaths();
            }
        }

        public IEnumerator LoadMainBundle()
        {
            string Url = "file://" + PlayClipsManager.GetMainPath();
            DB.CompareRevision(PlayClipsManager.GetMainPath());
            WWW www = new WWW(Url);

            yield return www;
            if (www.assetBundle != null)
            {
                mainBundle = www.assetBundle;

                // Needs the main bundle loaded first. The outfit and the mixer groups are looked
                // up by fixed asset names.
                AssetBundleRequest request = mainBundle.LoadAssetWithSubAssetsAsync("InOutfit");
                yield return request;
                SynoRoRoot.LevelSettings.settings.m_influencerOutfit = request.asset as Outfit;

                AssetBundleRequest mixerRequest = mainBundle.LoadAssetWithSubAssetsAsync("MainMixer");
                yield return mixerRequest;

                AudioMixer mixer = mixerRequest.asset as AudioMixer;
                // FindMatchingGroups(...)[0] throws if the mixer has no group of that name.
                SynoRoRoot.AppSettings.m_audioGameplayGroup = mixer.FindMatchingGroups("Gameplay")[0];
                SynoRoRoot.AppSettings.m_audioMusicGroup = mixer.FindMatchingGroups("Music")[0];
                SynoRoRoot.AppSettings.m_audioGameplaySnapshot = mixer.FindSnapshot("Gameplay");
                SynoRoRoot.AppSettings.m_audioPausedSnapshot = mixer.FindSnapshot("Pause");
            }
        }

        public void LoadImageFromMain(string spriteName, UnityEngine.UI.Image img)
        {
            // Needs LoadMainBundle to have completed, otherwise mainBundle is null. Only the first
            // sprite found is used.
            UnityEngine.Object[] sprites = mainBundle.LoadAssetWithSubAssets(spriteName, typeof(Sprite));
            img.sprite = (Sprite)sprites[0];
        }

        public void StartLevelWithAutoSelectItems(int level)
        {
            FENVEVEX.HYRoot.StartCo(DoStartLevelWithAutoSelectItems(level));
        }

        private IEnumerator DoStartLevelWithAutoSelectItems(int level)
        {
            int world = SynoRoRoot.GetWorldByLevel(level);

            // Worlds are passed zero-based here, so level 1 of world 1 selects the items for index
            // 0.
            yield return SynoRoRoot.SelectDefaultItemsForCurrentWorld(world - 1);

            StartLevel(level);
        }

        /// <summary>
        /// Start Loading the Level and the Intro if it has one.
        /// </summary>
        /// <param name="level">the desired level to run</param>
        public void StartLevel(int level)
        {
            // Resetting all three flags makes LoadNext treat this as a fresh run: with no intro,
            // it goes straight to LoadLevel.
            SynoRoRoot.LastLevelPlayed = level;
            ActiveLevel = level;
            bLevelLoaded = false;
            bIntroSceneLoaded = false;
            bOutSceneLoaded = false;

            if(HasIntroScene())
            {
                // Start Intro
                FENVEVEX.HYRoot.StartCo(LoadIntro());
            }
            else
            {
                LoadNext();
            }
        }

        /// <summary>
        /// Load the Cut Scene
        /// </summary>
        private IEnumerator LoadIntro()
        {
            UIActions.ShowSpinner(true);
            // Waits one frame so the spinner draws before the blocking unload.
            yield return null;

            // Unload the Selection map
            SceneManager.UnloadScene(GetMapSceneName());
            yield return Resources.UnloadUnusedAssets();

            // Load CutScene scene
            if (SynoRoRoot.IsFullGame)
            {
                yield return SceneManager.LoadSceneAsync(GetIntroSceneName(), LoadSceneMode.Single);
            }
            else
            {
                // Despues cargar el assetbundle dependiendo del numero_nivel.
                int activeTheme = SynoRoRoot.GetThemeByLevel(ActiveLevel);
                // The theme is formatted to two digits, so theme 3 gives "cutscene.03".
                string bundleName = string.Format("cutscene.{0:D2}", activeTheme);
                string assetName = "CutScene_Intro";

                string Url = "file://" + PlayClipsManager.GetAssetPathLite(bundleName);
                DB.CompareRevision(PlayClipsManager.GetAssetPathLite(bundleName));
                WWW www = new WWW(Url);
                yield return www;

                // Primero cargar assets del bundle
                yield return www.assetBundle.LoadAllAssetsAsync();
                // Ahora cargar la escena con el path del assetbundle que ya tiene cada cutscene
                yield return SceneManager.LoadSceneAsync(assetName, LoadSceneMode.Single);
                // Ahora descargar del garbage collector el assetbundle de la cutscene
                www.assetBundle.Unload(false);
            }

            yield return Resources.UnloadUnusedAssets();
            // Tells LoadLevel that the map scene is already gone.
            bIntroSceneLoaded = true;

            UIActions.ShowSpinner(false);
        }

        /// <summary>
        /// Loads the whole level to be played.
        /// Teardown and setup everything needed.
        /// </summary>
        private IEnumerator LoadLevel()
        {
            // Loading spinner
            UIActions.ShowSpinner(true);
            yield return null;

            // Check if we haven't unloaded the level selection scene because of a cutscene being played before the level. Unload it now.
            if(!bIntroSceneLoaded)
            {
                // The map is unloaded only when no intro did it first, so it is never unloaded
                // twice.
                SceneManager.UnloadScene(GetMapSceneName()); // Unload Level Selection
            }

            // Cleared right away so a later LoadNext does not mistake this run for one with an
            // intro.
            bIntroSceneLoaded = false;
            yield return Resources.UnloadUnusedAssets();

            // Load pertinent assetbundles
            yield return FENVEVEX.HYRoot.StartCo(LoadSceneBundles());

            // Load HUD and wait for it to be loaded
            yield return SceneManager.LoadSceneAsync("Hud", LoadSceneMode.Single);

            // Load Main scene
            yield return SceneManager.LoadSceneAsync(GetLevelSceneName(), LoadSceneMode.Additive);
            // The level scene has to be active for its skybox and fog to apply. It is looked up by
            // the same name used to load it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(GetLevelSceneName())); // Set lighting attributes of the level sene (skybox, fog)           
            DynamicSprites.LoadSprites();

            // From here, LoadNext goes on to the outro or the menu.
            bLevelLoaded = true;

            yield return Resources.UnloadUnusedAssets();

            UIActions.ShowSpinner(false);
        }

        /// <summary>
        /// Reloads the current level, loading the Hud and the level scene again.
        /// </summary>
        public void ReloadLevel()
        {
            if(ActiveLevel >= 0)
            {
                FENVEVEX.HYRoot.StartCo(DoReloadLevel());
            }
        }

        private IEnumerator DoReloadLevel()
        {
            // The ad plays while the spinner is up, before the scenes are replaced.
            UIActions.ShowSpinner(true);

            yield return DoShowAd();

            // Load HUD and wait for it to be loaded
            yield return SceneManager.LoadSceneAsync("Hud", LoadSceneMode.Single);

            // Load Main scene
            yield return SceneManager.LoadSceneAsync(GetLevelSceneName(), LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(GetLevelSceneName())); // Set lighting attributes of the level sene (skybox, fog)           
            DynamicSprites.LoadSprites();

            yield return Resources.UnloadUnusedAssets();

            UIActions.ShowSpinner(false);
        }

        // Load Outro Scene
        private IEnumerator LoadLevelOut()
        {
            UIActions.ShowSpinner(true);
            yield return null;

            // The level is unloaded first, so the outro loads in Single mode with nothing left to
            // tear down.
            SceneManager.UnloadScene(GetLevelSceneName());
            // Cleared so DoLoadMenu does not unload the level scene again or show an ad.
            bLevelLoaded = false; // Make LoadMenu think it should not do HUD stuff
            yield return Resources.UnloadUnusedAssets();

            yield return SceneManager.LoadSceneAsync(GetOutSceneName(), LoadSceneMode.Single);
            bOutSceneLoaded = true;
            yield return Resources.UnloadUnusedAssets();
            UIActions.ShowSpinner(false);
        }

        /// <summary>
        /// Called from the Loading Screen after a wait or when something wants the next scene.
        /// </summary>
        public void LoadNext()
        {
            // At most one of these three conditions is true for any combination of the flags, so
            // LoadNext starts exactly one coroutine.
            bool bShouldLoadLevelOut = (bLevelLoaded && HasOutScene()); // Level Loaded and has outro
            bool bShouldLoadMenu = (bOutSceneLoaded || (bLevelLoaded && !HasOutScene())); // Out Loaded or Level Loaded but No Out
            bool bShouldLoadLevel = (!bLevelLoaded && !bOutSceneLoaded); // No out and no level (Intro played)

            if (bShouldLoadLevel) // If hasn't Loaded a level nor check if he needs an Out
            {
                FENVEVEX.HYRoot.StartCo(LoadLevel());
            }
            if (bShouldLoadLevelOut) // If hasn't Loaded Outro and hasn't played Out Yet
            {
                FENVEVEX.HYRoot.StartCo(LoadLevelOut());
            }
            if(bShouldLoadMenu) // If should load the level selection map
            {
                FENVEVEX.HYRoot.StartCo(DoLoadMenu());
            }
        }

        /// <summary>
        /// Loads pretty lights flashy menu
        /// </summary>
        public void LoadMenu()
        {
            FENVEVEX.HYRoot.StartCo(DoLoadMenu());
        }

        /// <summary>
        /// Loads pretty lights flashy menu
        /// </summary>
        public IEnumerator DoLoadMenu()
        {
            UIActions.ShowSpinner(true);
            yield return null; // Ensure everything started (loadnext could be called by something in the main intro/outro scene

            if (bLevelLoaded)
            {
                // Level 0 never shows an ad on exit.
                if(ActiveLevel > 0) // Don't play ad the second time if the player wants to exit
                {
                    yield return DoShowAd();
                }
                SceneManager.UnloadScene(GetLevelSceneName()); // Unload Level scene
                // Config references are cleared before UnloadUnusedAssets, because assets that are
                // still referenced are not freed.
                SynoRoRoot.LevelSettings.settings.ClearIngameResources(); // Clear config references always, they can contain asset references....
                assetsRef.Clear();
                yield return Resources.UnloadUnusedAssets();
            }
            else if (bOutSceneLoaded)
            {
                // The outro already unloaded the level scene; its config references are cleared
                // here too, so the unload after the menu frees its assets.
                SynoRoRoot.LevelSettings.settings.ClearIngameResources();
                assetsRef.Clear();
            }
            bLevelLoaded = false;
            bIntroSceneLoaded = false;
            bOutSceneLoaded = false;
            // Resets to "no level", which disables ReloadLevel.
            ActiveLevel = -1;

            yield return SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single); // Load Main menu
            yield return Resources.UnloadUnusedAssets();
            DynamicSprites.LoadSprites();

            // Different code for Full and Lite Version
            if (SynoRoRoot.IsFullGame)
            {
                yield return SceneManager.LoadSceneAsync(GetMapSceneName(), LoadSceneMode.Additive); // Map
            }
            else
            {
                yield return FENVEVEX.HYRoot.StartCo(LoadAndSetLiteBackgrounds());
                yield return SceneManager.LoadSceneAsync("Lite_ProgressMap", LoadSceneMode.Additive); // MapLite
            }

            UIActions.ShowSpinner(false);
        }

        IEnumerator LoadAndSetLiteBackgrounds()
        {
            // A stored theme list is reused. A new one is generated only when none exists yet.
            ArrayList themes = PersistentData.ThemesConfigDelta;
            if(themes == null) // No backgrounds played before, for example was on the first level
            {
                GenerateThemesConfig(); // Need themes config list
                themes = PersistentData.ThemesConfigDelta;
            }

            for (int theme = 0; theme < themes.Count; theme++)
            {
                // Themes may be stored as doubles, hence the Convert. Theme 7 gives "ui.07".
                string bundleName = string.Format("ui.{0:D2}", Convert.ToInt32(themes[theme]));
                string assetName = "uibackground";

                string Url = "file://" + PlayClipsManager.GetAssetPathLite(bundleName);
                DB.CompareRevision(PlayClipsManager.GetAssetPathLite(bundleName));
                WWW www = new WWW(Url);
                yield return www;
                AssetBundle backgroundBundle = www.assetBundle;

                // The theme index here must match the index in
                // BackgroundsConfig.backgroundsSprites. Sprites are read by the "_left"/"_right"
                // suffix.
                BackgroundsConfig.backgroundsSprites[theme].leftSprite = backgroundBundle.LoadAsset<Sprite>(assetName + "_left");
                BackgroundsConfig.backgroundsSprites[theme].rightSprite = backgroundBundle.LoadAsset<Sprite>(assetName + "_right");

                // Unload(false) keeps the sprites that were just loaded.
                backgroundBundle.Unload(false);
            }

            yield return null;
        }

        private IEnumerator LoadSceneBundles()
        {
            // Delete previously loaded assets
            if (themeBundle != null)
            {
                // Unload(true) destroys everything loaded from the old bundle, so assetsRef is
                // cleared along with it.
                themeBundle.Unload(true); // Unloads ALL the loaded assets and their memory on the engine
                themeBundle = null;
                assetsRef.Clear();
            }

            // Load AssetBundle
            string Url = "file://" + PlayClipsManager.GetThemePathByActiveLevel(ActiveLevel);
            DB.CompareRevision(PlayClipsManager.GetThemePathByActiveLevel(ActiveLevel));
            WWW www = new WWW(Url);
            yield return www;
            themeBundle = www.assetBundle;

            // Get all asset names and set them on the assets config
            bool bBossFound = false;

            // Asset names are matched by substring, so the boss test runs before the joke, screen
            // and enemy tests and wins over them.
            string bossName = GetBossByLevel(ActiveLevel);
            
            // Reset prefabs known outside an scene
            SynoRoRoot.LevelSettings.settings.m_screenPrefab = SynoRoRoot.LevelSettings.settings.m_jokePrefab = null;

            foreach (string assetName in themeBundle.GetAllAssetNames())
            {
                if (assetName.Contains("enemies") || assetName.Contains("terrains") || assetName.Contains("events"))
                {
                    if (assetName.Contains(bossName))
                    {
                        AssetBundleRequest request = themeBundle.LoadAssetWithSubAssetsAsync(assetName);                        
                        yield return request;                        
                        SynoRoRoot.LevelSettings.settings.m_bossPrefab = request.asset as GameObject;
                        bBossFound = true;
                    }
                    else if(assetName.Contains("joke"))
                    {
                        AssetBundleRequest request = themeBundle.LoadAssetWithSubAssetsAsync(assetName);
                        yield return request;
                        SynoRoRoot.LevelSettings.settings.m_jokePrefab = request.asset as GameObject;
                    }
                    else if(assetName.Contains("screen"))
                    {
                        AssetBundleRequest request = themeBundle.LoadAssetWithSubAssetsAsync(assetName);
                        yield return request;
                        SynoRoRoot.LevelSettings.settings.m_screenPrefab = request.asset as GameObject;
                    }
                    else if (assetName.Contains("ra01"))
                    {
                        AssetBundleRequest request = themeBundle.LoadAssetWithSubAssetsAsync(assetName);
                        yield return request;
                        SynoRoRoot.LevelSettings.settings.m_railEnemy = request.asset as GameObject;
                    }
                    else if (assetName.Contains("en01a") || assetName.Contains("en01b") || assetName.Contains("en02a") || assetName.Contains("en02b"))
                    {
                        AssetBundleRequest request = themeBundle.LoadAssetWithSubAssetsAsync(assetName);
                        yield return request;
                        // These enemies are held in assetsRef only so that UnloadUnusedAssets does
                        // not free them during the level.
                        assetsRef.Add(request.asset);
                    }
                }

                // This runs inside the loop, so the boss prefab is cleared for every asset seen
                // before the boss is found.
                if (!bBossFound)
                {
                    SynoRoRoot.LevelSettings.settings.m_bossPrefab = null;
                }
            }
        }

        public void LoadGameSelection()
        {
            FENVEVEX.HYRoot.StartCo(DoLoadGameSelection());
        }

        private IEnumerator DoLoadGameSelection()
        {
            UIActions.ShowSpinner(true);
            
            // Return to Portrait orientation
            SynoRoRoot.ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Portrait;

            // Unload everything
            SynoRoRoot.LevelSettings.settings.ClearAllResources(); // Clear config references always, they can contain asset references....
            assetsRef.Clear();
            yield return Resources.UnloadUnusedAssets();

            // Load Discovery view
            yield return SceneManager.LoadSceneAsync("Splash");

            // Unload cached scenes on the controller
            UnloadBundles();

            // Restart Discovery
            UIEvents.StartScreenEvents.DiscoveryStart.Invoke();

            UIActions.ShowSpinner(false);
        }

        // We need our own ad code because Level Reloads and FullGameSelectionTries does not pass through the LoadingController
        private IEnumerator DoShowAd()
        {
            if (!PersistentData.IsPremium && FENVEVEX.Config.GetBool("Global", "AddsEnabled"))
            {
                // Time Interval check
                float currentTime = Time.realtimeSinceStartup;
                int cooldown = FENVEVEX.Config.GetInt("Global", "AddsCooldown");
                // The cooldown is in seconds of real time, so time scale does not affect it. If
                // the last ad was at 100 with a cooldown of 60, the next ad can show after 160.
                if (currentTime - FENVEVEX.HYAds.LastTimeAdShowed > cooldown)
                {
                    if (FENVEVEX.HYAds.VideoReady)
                    {
                        // Falls back to an interstitial whenever no video is ready.
                        yield return FENVEVEX.HYRoot.StartCo(FENVEVEX.HYAds.CoShowVideo());
                    }
                    else
                    {
                        yield return FENVEVEX.HYRoot.StartCo(FENVEVEX.HYAds.CoShowInterstitial());
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Unloads all loaded AssetBundles.
        /// </summary>
        private void UnloadBundles()
        {
            if (sceneBundle != null)
            {
                sceneBundle.Unload(true);
                sceneBundle = null;
            }
            if (mainBundle != null)
            {
                mainBundle.Unload(true);
                mainBundle = null;
            }
            if (themeBundle != null)
            {
                themeBundle.Unload(true);
                themeBundle = null;
            }

            // Not awaited. The unused assets are freed asynchronously.
            Resources.UnloadUnusedAssets();
        }

        // Assets name
        private static string GetBossByLevel(int level)
        {
            string bossName = "bo";

            if (SynoRoRoot.IsFullGame)
            {
                bossName += "01";
            }
            else
            {
                int world = SynoRoRoot.GetWorldByLevel(level);
                // In the lite game, world 3 gives "bolite_w3". In the full game it is always
                // "bo01".
                bossName += @"lite_w" + world.ToString();
            }

            return bossName;
        }

        // Theme Bundle Name
        private string GetThemeBundleName()
        {
            int world = SynoRoRoot.GetWorldByLevel(ActiveLevel);

            // Level 0 belongs to world 5
            if(ActiveLevel == 0)
            {
                // Level 0 is treated as world 5, the same way as in DecorateDefinitionName.
                world = 5;
            }

            if (SynoRoRoot.IsFullGame)
            {
                return string.Format("theme.{0:D2}{1}", world, SynoRoRoot.GameID.ToLower());
            }
            else
            {               
                int theme = PersistentData.GetThemeByWorldIndex(world);
                return string.Format("theme.{0:D2}g0001", theme);
            }
        }

        // True if the current level has an scene associated for the cutscene process to work.
        private bool HasIntroScene()
        {
            bool bHasScene = false;
            if(SynoRoRoot.IsFullGame) // In full game every level has an intro just set the file properly in the bundle
            {                
                bHasScene = !string.IsNullOrEmpty(GetScenePath(GetIntroSceneName())); // There is a scene in the sceneList
            }
            else // In lite only one level per world has an intro
            {
                // In the lite game, levels 1, 6, 11, ... have intros. Level 0 does not, because 0
                // % 5 is 0.
                int levelInWorld = ActiveLevel % 5;
                if (levelInWorld == 1) // First level each 5 has an intro cutscene
                {
                    bHasScene = true;
                }
            }
            return bHasScene;
        }

        // True if the current level has an scene associated for the cutscene process to work.
        private bool HasOutScene()
        {
            return !string.IsNullOrEmpty(GetScenePath(GetOutSceneName())); // There is a scene in the sceneList
        }

        private void GenerateThemesConfig()
        {
            // wL holds themes that are preferred when unplayed. bL themes are never chosen from
            // the generic range.
            ArrayList whiteThemes = (ArrayList)FENVEVEX.Config.GetObject("ThemesConfig", "wL");
            ArrayList blackThemes = (ArrayList)FENVEVEX.Config.GetObject("ThemesConfig", "bL");
            ArrayList playedThemes = PersistentData.ThemesPlayed;

            // Setup backgrounds to play
            ArrayList listThemes = new ArrayList();
            ArrayList pureWhiteThemes = new ArrayList();
            int numGenericThemes = FENVEVEX.Config.GetInt("Global", "NumGenericThemes");
            int numThemesPerGame = FENVEVEX.Config.GetInt("Global", "NumThemesPerGame");

            // Select Backgrounds for this scene group
            foreach (object theme in whiteThemes)
            {
                if (!playedThemes.Contains(theme)) // This theme has not appeared before
                {                            
                    listThemes.Add(theme); // Select as active theme
                }
                if(listThemes.Count == numThemesPerGame)
                {
                    break; // Already have selected backgrounds for this scene group
                }
            }
            if (listThemes.Count < numThemesPerGame) // If didnt select all needed backgrounds, from themes not played, use generic themes
            {
                // Select pure white themes            
                for (double i = 1.0; i <= numGenericThemes; i++)
                {
                    if (!playedThemes.Contains(i) && !blackThemes.Contains(i) && !listThemes.Contains(i))
                    {
                        // Has not appeared before, and is not blacklisted
                        pureWhiteThemes.Add(i);
                    }
                }
                if (listThemes.Count + pureWhiteThemes.Count <= numThemesPerGame) // Add all white no played
                {
                    foreach (object theme in pureWhiteThemes)
                    {
                        listThemes.Add(theme);
                    }
                }
                else // Select random from the white no played
                {
                    // Picks without replacement, so no theme is chosen twice.
                    while (listThemes.Count < numThemesPerGame)
                    {
                        int index = UnityEngine.Random.Range(0, pureWhiteThemes.Count);
                        listThemes.Add(pureWhiteThemes[index]);
                        pureWhiteThemes.RemoveAt(index);
                    }
                }
            }
            // This loop never ends if too few themes are left unblacklisted and not yet in the
            // list to reach numThemesPerGame.
            while (listThemes.Count < numThemesPerGame) // If out of pure whites, continue selecting from whiteList
            {
                // Random.Range with int arguments excludes the maximum, so +1 lets
                // numGenericThemes itself be chosen.
                double random = UnityEngine.Random.Range(1, numGenericThemes + 1) * 1.0;
                if(!blackThemes.Contains(random) && !listThemes.Contains(random))
                {
                    listThemes.Add(random);
                }
            }

            // Update delta configuration and played themes automatically
            PersistentData.ThemesConfigDelta = listThemes;
            // The chosen themes are recorded as played, so the next generation prefers other
            // themes.
            PersistentData.UpdateThemesPlayed(listThemes);
        }

        // Get the spcific scene path if contained to load it.
        private string GetScenePath(string sceneName)
        {
            for (int i = 0; i < sceneList.Length; ++i)
            {
                // The match is by substring, so "X_CutIn01" also matches a path such as
                // "X_CutIn010".
                if (sceneList[i].Contains(sceneName))
                {
                    return sceneList[i];
                }
            }
            return string.Empty;
        }
        
        private string GetIntroSceneName()
        {
            // Two-digit level numbers: level 7 gives "<GameID>_CutIn07".
            return SynoRoRoot.GameID + "_CutIn" + ActiveLevel.ToString("D2");
        }

        private string GetOutSceneName()
        {
            return SynoRoRoot.GameID + "_CutOut" + ActiveLevel.ToString("D2");
        }
        
        private string GetLevelSceneName()
        {
            return SynoRoRoot.GameID + "_Level" + ActiveLevel.ToString("D2");
        }

        private string GetMapSceneName()
        {
            return SynoRoRoot.GameID + "_ProgressMap";
        }

        /// <summary>
        /// Adds the world number to a definition
        /// </summary>
        /// <param name="definitionName">Definition's name</param>
        /// <returns>The definition name + a world suffix</returns>
        public string DecorateDefinitionName(string definitionName)
        {
            if (SynoRoRoot.IsFullGame)
            {
                return definitionName;
            }
            else
            {
                // In the lite game, level 0 uses world 5, so "Foo" becomes "Foo_W5".
                return string.Format("{0}_W{1}", definitionName, ActiveLevel == 0 ? 5 : SynoRoRoot.GetWorldByLevel(ActiveLevel));
            }
        }        

        // Number of the unlocked active level (LEVEL, not index)
        public int ActiveLevel { get; set; }
    }
}
