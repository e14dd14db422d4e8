/*
 * Implements the level's game rules as a single scene-wide instance that other components reach
 * through Instance. Awake registers the instance and creates the event objects. Start spawns and
 * dresses the player vehicle, creates the camera, starts the audio and wires the event listeners.
 * Each frame while the status is Playing, Update evaluates the victory and loss flags and timers
 * and pushes fuel and turbo values to the HUD. On the one frame the status leaves Playing, it
 * records coins, score and progress, then starts a coroutine that raises the matching end-of-level
 * UI event once clip playback stops. Other components feed the rules through the Notify, Register
 * and ConfigureBoss methods, which only set flags or collections that
 * CheckVictoryAndLossConditions reads later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using FENVEVEX;

namespace SynoRo
{
    /// <summary>
    /// A singleton which implements the game rules.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Playing is the only state in which Update evaluates conditions. Only Start and
        /// CheckVictoryAndLossConditions assign the status, so once it leaves Playing it stays
        /// there for the rest of the level.
        /// </summary>
        public enum GameStatus
        {
            Playing,
            FinishLineCrossed,
            VehicleDestroyed,
            OutOfFuel,
            FlippedOver,
            EnteredInstantDeathTrigger,
            BossKilled,
            TutorialEnded
        }

        public const string INSTANT_DEATH_TAG = "Instant Death";

        /// <summary>
        /// Set by the first Awake to run; any later instance only logs an error, and Instance keeps
        /// returning the first one.
        /// </summary>
        private static GameController m_uniqueInstance;

        public static GameController Instance
        {
            get { return m_uniqueInstance; }
        }

        /// <summary>
        /// Used both as the spawn position and as the zero-progress x coordinate in
        /// CalculatePlayerProgress.
        /// </summary>
        public Transform m_startingPoint;
        /// <summary>
        /// Copied into Physics2D.gravity in Start, so it affects every 2D body in the scene, not
        /// just the player vehicle.
        /// </summary>
        public Vector2 m_gravity = new Vector2(0.0f, -9.8f);

        // State variables for victory and loss conditions.
        private float m_outOfFuelTimer = 0.0f;

        /// <summary>
        /// Seconds the vehicle has been continuously flipped over while moving no faster than the
        /// configured speed; reset to zero as soon as either condition fails.
        /// </summary>
        private float m_flippedOverTimer = 0.0f;

        /// <summary>
        /// A reference to the camera that keeps the player vehicle in the middle of the screen.
        /// It might be moved by other components such as EnemyController to track other game objects.
        /// </summary>
        public FollowCamera Camera { get; private set; }

        /// <summary>
        /// A reference to the VehicleController component of the player vehicle.
        /// </summary>
        public VehicleController PlayerVehicleController { get; private set; }

        public SpotlightEffect SpotlightEffect { get; private set; }

        /// <summary>
        /// Used to store how many coins the player collects before the level is completed. This value
        /// is used at the end of the level to update the total amount of coins in PersistentData.
        /// </summary>
        public int NumCoinsCollected { get; set; }

        /// <summary>
        /// How long the vehicle has been out of fuel.
        /// </summary>
        public float OutOfFuelTimer
        {
            // Only advances while CheckVictoryAndLossConditions runs, so it freezes when condition
            // checks are disabled or the level has ended.
            get { return m_outOfFuelTimer; }
        }

        /// <summary>
        /// The default visual layer with the less saturated look used to normally play the game.
        /// </summary>
        [SerializeField]
        private VisualLayer m_defaultVisualLayer = null;
        public VisualLayer DefaultVisualLayer
        {
            get { return m_defaultVisualLayer; }
        }

        /// <summary>
        /// Set by NotifyTutorialEnded and never cleared here; it outranks every other condition in
        /// CheckVictoryAndLossConditions.
        /// </summary>
        private bool m_tutorialEnded;
        /// <summary>
        /// If this variable is disabled, the game will not evaluate most victory and loss conditions.
        /// Setting this to false can simplify subsequent levels after the game tutorial.
        /// </summary>
        public bool CheckVictoryAndLossConditionsEnabled { get; set; }

        /// <summary>
        /// Useful for getting a reference to the current active enemies.
        /// Currently being used by Gun and ExplosiveBarrel components to apply
        /// damage to enemies in range. Check their implementations for examples
        /// on how to get a reference to all EnemyController components that are
        /// present inside this HashSet.
        /// <seealso cref="Gun"/>
        /// <seealso cref="ExplosiveBarrel"/>
        /// </summary>
        public HashSet<EnemyController> Enemies { get; private set; }

        /// <summary>
        /// While this is null, CalculatePlayerProgress returns 0.
        /// </summary>
        private GameObject m_endOfLevelMarker = null;
        /// <summary>
        /// A GameObject placed at the end of the level. It is used to
        /// calculate the progress percentage of the player in the current
        /// level, and might replace the FinishLineController in future revisions.
        /// <seealso cref="GameController.CalculatePlayerProgress"/>
        /// </summary>
        public GameObject EndOfLevelMarker
        {
            get { return m_endOfLevelMarker; }

            set
            {
                m_endOfLevelMarker = value;
            }
        }

        private GameStatus m_gameStatus;
        /// <summary>
        /// Read-only to other components; it changes only through Start and
        /// CheckVictoryAndLossConditions.
        /// </summary>
        public GameStatus gameStatus
        {
            get { return m_gameStatus; }
        }

        // Game flow related variables.
        private bool m_finishLineWasCrossed = false;
        /// <summary>
        /// Latched by NotifyEnteredInstantDeathTrigger and read as a loss condition on the next
        /// condition check.
        /// </summary>
        private bool m_instantDeathTriggerWasEntered = false;
        /// <summary>
        /// Latched by the boss death listener added in ConfigureBoss, and only when the boss's
        /// health is at or below zero.
        /// </summary>
        private bool m_bossWasKilled = false;
        /// <summary>
        /// Null unless ConfigureBoss has been called; this decides which progress formula
        /// CalculatePlayerProgress uses.
        /// </summary>
        private BossController m_bossController;

        public BossController BossController
        {
            get
            {
                return m_bossController;
            }
        }

        /// <summary>
        /// Written only by PauseGame.
        /// </summary>
        public bool IsPaused
        {
            get; private set;
        }

        //CUSTOM EVENTS
        private IntEvent m_goodLanding;
        /// <summary>
        /// This and every event object below are created in Awake, so these getters return null if
        /// they are read before Awake has run.
        /// </summary>
        public IntEvent GoodLanding
        {
            get { return m_goodLanding; }
        }
        private IntEvent m_frontFlipDetected;
        public IntEvent FrontFlipDetected
        {
            get { return m_frontFlipDetected; }
        }
        private IntEvent m_backFlipDetected;
        public IntEvent BackFlipDetected
        {
            get { return m_backFlipDetected; }
        }
        private FloatEvent m_fuelCollected;
        public FloatEvent FuelCollected
        {
            get { return m_fuelCollected; }
        }
        private UnityEvent m_turboCollected;
        public UnityEvent TurboCollected
        {
            get { return m_turboCollected; }
        }
        private UnityEvent m_turboUsedWhileOutOfTurbo;
        public UnityEvent TurboUsedWhileOutOfTurbo
        {
            get { return m_turboUsedWhileOutOfTurbo; }
        }
        private IntEvent m_vehicleTookDamage;
        public IntEvent VehicleTookDamage
        {
            get { return m_vehicleTookDamage; }
        }
        private UnityEvent m_bossAppeared;
        public UnityEvent BossAppeared
        {
            get { return m_bossAppeared; }
        }
        private IntEvent m_enemyAppeared;
        public IntEvent EnemyAppeared
        {
            get { return m_enemyAppeared; }
        }
        private UnityEvent m_enemyKilled;
        public UnityEvent EnemyKilled
        {
            get { return m_enemyKilled; }
        }
        private UnityEvent m_obstacleKilled;
        public UnityEvent ObstacleKilled
        {
            get { return m_obstacleKilled; }
        }
        /// <summary>
        /// Found on this object or its children in Awake, and used by CreateDroppableItem and
        /// SetDroppableItemsSettings.
        /// </summary>
        private ItemsFactory m_itemsFactory;

        public AudioClip m_levelMusic;
        public AudioClip m_levelAmbience;

        /// <summary>
        /// Taken from Time.time, which is scaled time, so periods paused with a time scale of 0 are
        /// not counted in the level time.
        /// </summary>
        private float m_startingTime;
        private float m_levelTime;

        /// <summary>
        /// Remembers the last critical state sent to the HUD, so the enable and disable events fire
        /// only on transitions and not every frame.
        /// </summary>
        private bool m_wasFuelCritical;
        private bool m_wasTurboCritical;

        public void Awake()
        {
            CheckVictoryAndLossConditionsEnabled = true;
            m_startingTime = Time.time;

            // The first Awake claims the singleton slot.
            if (m_uniqueInstance == null)
                m_uniqueInstance = this;
            else
                Debug.LogError("There are two or more instances of the GameController component. There " +
                    "can be only one of them.");

            StaticConstruct.ForceInit();
            this.Enemies = new HashSet<EnemyController>();
            this.m_goodLanding = new IntEvent();
            this.m_frontFlipDetected = new IntEvent();
            this.m_backFlipDetected = new IntEvent();
            this.m_fuelCollected = new FloatEvent();
            this.m_turboCollected = new UnityEvent();
            this.m_turboUsedWhileOutOfTurbo = new UnityEvent();
            this.m_vehicleTookDamage = new IntEvent();
            this.m_bossAppeared = new UnityEvent();
            this.m_enemyAppeared = new IntEvent();
            this.m_enemyKilled = new UnityEvent();
            this.m_obstacleKilled = new UnityEvent();
            // Searched on this object and its children.
            this.m_itemsFactory = GetComponentInChildren<ItemsFactory>();
        }

        /// <summary>
        /// Puts the time scale back to 1 so a pause cannot outlive this controller, and restores
        /// the gameplay audio snapshot.
        /// </summary>
        public void OnDisable()
        {
            Time.timeScale = 1.0f;
            if (SynoRoRoot.AppSettings.m_audioGameplaySnapshot != null)
            {
                SynoRoRoot.AppSettings.m_audioGameplaySnapshot.TransitionTo(0.0f);  
            }
        }

        /// <summary>
        /// Depends on Awake having created the events, and on the level and app settings being
        /// available.
        /// </summary>
        public void Start()
        {
            // Initialize physics and instantiate player.
            Physics2D.gravity = m_gravity;

            // Spawns the vehicle at the starting point with no rotation; later code assumes this
            // reference is set.
            this.PlayerVehicleController = SynoRoRoot.LevelSettings.settings.m_vehicleCustomization.InstantiateVehicle(m_startingPoint.position, Quaternion.identity);

            // An empty seat or a seat without a passenger is skipped, so vehicles without a driver
            // or an influencer still start.
            Seat driverSeat = PlayerVehicleController.Seats[SeatRole.Driver];
            if (driverSeat != null)
            {
                PassengerController driverPassenger = driverSeat.Passenger;
                if (driverPassenger != null)
                {
                    driverPassenger.Outfit = SynoRoRoot.LevelSettings.settings.m_driverOutfit;
                }
            }

            Seat influencerSeat = PlayerVehicleController.Seats[SeatRole.Influencer];
            if (influencerSeat != null)
            {
                PassengerController influencerPassenger = influencerSeat.Passenger;
                if (influencerPassenger != null)
                {
                    influencerPassenger.Outfit = SynoRoRoot.LevelSettings.settings.m_influencerOutfit;
                    // Only the influencer passenger gets a weapon from the level settings.
                    influencerPassenger.ShooterController.ChangeWeapon(SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab);
                }   
            }
            // Initialize camera.
            this.Camera = Instantiate(SynoRoRoot.AppSettings.m_gameplayCameraPrefab);
            // The camera follows the player vehicle; the spotlight effect is taken from the camera
            // object and may be null.
            if (Camera != null)
            {
                Camera.Target = PlayerVehicleController;
                this.SpotlightEffect = Camera.GetComponent<SpotlightEffect>();
            }

            //initialize music
            GameObject levelMusic = AudioUtils.PlayLoopingSound(m_levelMusic, SynoRoRoot.AppSettings.m_audioMusicGroup);
            // Both looping sounds go to the music mixer group and are parented to this object, so
            // they are removed together with it.
            GameObject levelAmbience = AudioUtils.PlayLoopingSound(m_levelAmbience, SynoRoRoot.AppSettings.m_audioMusicGroup);
            levelMusic.transform.SetParent(this.transform);
            levelAmbience.transform.SetParent(this.transform);

            // Reset game conditions.
            m_gameStatus = GameStatus.Playing;
            // Clears the level flags before play begins.
            m_finishLineWasCrossed = false;
            m_bossWasKilled = false;
            NumCoinsCollected = 0;

            // Each EnemyKilled invocation increments the persistent kill total, which Update later
            // sends as the ranking score.
            m_enemyKilled.AddListener(() =>
            {
                PersistentData.AddEnemyKilled();
            });

            // Landing and flip combos reach the UI only when no tutorial is running.
            if (TutorialController.Instance == null)
            {
                m_goodLanding.AddListener((int combo) =>
                {
                    UIEvents.GameplayEvents.GoodLanding.Invoke(combo);
                });
                m_frontFlipDetected.AddListener((int combo) =>
                {
                    UIEvents.GameplayEvents.FrontFlip.Invoke(combo);
                });
                m_backFlipDetected.AddListener((int combo) =>
                {
                    UIEvents.GameplayEvents.BackFlip.Invoke(combo);
                });
            }

            //invoke start game
            if (TutorialController.Instance == null)
            {
                // The game-begin UI event is also suppressed during the tutorial, but the current
                // level is still reported below.
                UIEvents.GameplayEvents.GameBegin.Invoke();
            }

            //send current level played and start level
            UIEvents.GameplayEvents.CurrentLevel.Invoke(SynoRoRoot.LastLevelPlayed.ToString());

        }

        // Update is called once per frame
        public void Update()
        {

            // Clear all enemy entries that don't exist anymore.
            Enemies.RemoveWhere(enemy => { return enemy == null; });

            // The whole block runs only while Playing, so the end-of-level branch below executes
            // on exactly one frame: the frame the status changes.
            if (m_gameStatus == GameStatus.Playing)
            {
                if (CheckVictoryAndLossConditionsEnabled)
                    CheckVictoryAndLossConditions();

                // Checked again because CheckVictoryAndLossConditions above may have just ended
                // the level.
                if (m_gameStatus == GameStatus.Playing)
                {
                    // Update fuel, turbo, health UI.
                    float fuelValue = PlayerVehicleController.RemainingFuel / PlayerVehicleController.m_fuelCapacity;
                    // Fuel is sent as a fraction of capacity; for example, 30 units left of a 120
                    // capacity sends 0.25.
                    UIEvents.HUDEvents.FuelChange.Invoke(fuelValue);

                    // With a critical value of 0.2, a drop from 0.25 to 0.19 sends enable once,
                    // further drops send nothing, and rising back above 0.2 sends disable.
                    if (!m_wasFuelCritical && fuelValue <= SynoRoRoot.AppSettings.m_criticalFuelValue)
                    {
                        m_wasFuelCritical = true;
                        UIEvents.HUDEvents.FuelCritical.Invoke("enable");
                    }
                    else if (m_wasFuelCritical && fuelValue > SynoRoRoot.AppSettings.m_criticalFuelValue)
                    {
                        m_wasFuelCritical = false;
                        UIEvents.HUDEvents.FuelCritical.Invoke("disable");
                    }
                        
                    // Turbo is sent unnormalized and compared directly against the critical turbo
                    // value below.
                    UIEvents.HUDEvents.TurboChange.Invoke(PlayerVehicleController.VehiclePhysics.RemainingTurbo);

                    if (!m_wasTurboCritical && PlayerVehicleController.VehiclePhysics.RemainingTurbo <= SynoRoRoot.AppSettings.m_criticalTurboValue)
                    {
                        m_wasTurboCritical = true;
                        UIEvents.HUDEvents.TurboCritical.Invoke("enable");
                    }
                    else if (m_wasTurboCritical && PlayerVehicleController.VehiclePhysics.RemainingTurbo > SynoRoRoot.AppSettings.m_criticalTurboValue)
                    {
                        m_wasTurboCritical = false;
                        UIEvents.HUDEvents.TurboCritical.Invoke("disable");
                    }
                    
                }
                // Show screen when the level has ended.
                else
                {
                    // Disable player control.
                    PlayerVehicleController.VehicleInput.InputEnabled = false;

                    // Update UI with info about player vehicle status.
                    if (PlayerVehicleController.VehicleDamage != null)
                    {
                        // Health is rounded up to a whole percent; for example, 45 health of 120
                        // initial life gives 37.5, which becomes "38%".
                        int healthPercent = Mathf.CeilToInt((PlayerVehicleController.VehicleDamage.Health/ PlayerVehicleController.VehicleDamage.m_lifeDeterminedByPart.InitialLife) * 100.0f);
                        UIEvents.HUDEvents.HealthChange.Invoke(string.Format("{0}%", healthPercent));
                    }

                    // Coins are banked for every ending, losses included.
                    PersistentData.AddCoins(NumCoinsCollected);
                    // The score sent is the persistent total of enemies killed, not a count for
                    // this level.
                    HYRoot.Ranking.SendScore(PersistentData.EnemiesKilled);

                    var progress = CalculatePlayerProgress();
                    // Reports the result string, the coins collected and the progress as a
                    // percentage; TutorialEnded maps to an empty result.
                    OmniataEvents.TrackLevel(GetResultFromGameStatus(m_gameStatus),
                        NumCoinsCollected,
                        progress * 100.0f);

                    switch (m_gameStatus)
                    {
                        // Unreachable here, because this branch runs only after the status has
                        // left Playing.
                        case GameStatus.Playing:
                            break;
                        case GameStatus.FinishLineCrossed:
                        case GameStatus.BossKilled:
                            //send level time
                            m_levelTime = Time.time - m_startingTime;
                            // For example, 125.7 seconds gives 2 minutes and 5 seconds, formatted
                            // as "2:05".
                            int minutes = (int)(m_levelTime / 60.0f);
                            int seconds = (int)(m_levelTime % 60.0f);
                            UIEvents.GameplayEvents.LevelTime.Invoke(string.Format("{0}:{1:D2}", minutes, seconds));
                            // Checked before the other win branches, so a non-premium player at or
                            // past the last freemium level always gets the demo-finished screen.
                            if (!PersistentData.IsPremium && SynoRoRoot.LastLevelPlayed >= SynoRoRoot.LAST_FREEMIUM_LEVEL)
                            {
                                // The unlocked level advances only when the player finished the
                                // highest unlocked level; replaying an earlier level unlocks
                                // nothing.
                                if (SynoRoRoot.LastLevelPlayed == PersistentData.CurrentLevel)
                                {
                                    PersistentData.CurrentLevel++;
                                }
                                StartCoroutine(CoLevelEnded(UIEvents.GameplayEvents.DemoFinished));
                            }
                            else if (SynoRoRoot.LastLevelPlayed == 30)
                            {
                                // This branch marks the game as completed and does not advance
                                // CurrentLevel.
                                PersistentData.CurrentGameCompleted = true;
                                StartCoroutine(CoLevelEnded(UIEvents.GameplayEvents.GameCompleted));
                            }
                            else
                            {
                                if (SynoRoRoot.LastLevelPlayed == PersistentData.CurrentLevel)
                                {
                                    PersistentData.CurrentLevel++;
                                }
                                StartCoroutine(CoLevelEnded(UIEvents.GameplayEvents.LevelFinished));
                            }

                            // Saves after any CurrentLevel change above, while the UI event is
                            // still waiting in its coroutine.
                            PersistentData.Save();    
                            break;
                        case GameStatus.VehicleDestroyed:
                        case GameStatus.OutOfFuel:
                        case GameStatus.FlippedOver:
                        case GameStatus.EnteredInstantDeathTrigger:
                            // Running out of fuel gets its own game-over event; every other loss
                            // shares one.
                            if (m_gameStatus == GameStatus.OutOfFuel)
                            {
                                StartCoroutine(CoLevelEnded(UIEvents.GameplayEvents.GameOverFuel));
                            } else
                            {
                                StartCoroutine(CoLevelEnded(UIEvents.GameplayEvents.GameOverOther));
                            }             
                            
                            //send level progress based on gameplay
                            int percent = Mathf.FloorToInt(progress * 100);
                            // Progress is floored for display; for example, 0.678 becomes "67 %".
                            UIEvents.GameplayEvents.LevelProgress.Invoke(string.Format("{0} %", percent.ToString()));
                            //save.
                            PersistentData.Save();
                            
                            break;
                        case GameStatus.TutorialEnded:
                            {
                            // The tutorial end resets the unlocked level to 1, saves, and loads
                            // the next scene at once, without waiting for clips.
                            PersistentData.CurrentLevel = 1;
                            PersistentData.Save();
                            SynoRoRoot.Loader.LoadNext();
                            } 
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moved to LateUpdate to avoid glitches while using the SpotlightEffect.
        /// </summary>
        public void LateUpdate()
        {
            // Each reference is checked because the spotlight effect may be absent and this can
            // run before Start has spawned the vehicle.
            if (SpotlightEffect != null && SpotlightEffect.isActiveAndEnabled && PlayerVehicleController != null)
            {
                // Aims at the world-space centre of the vehicle's bounds, taken as the vehicle
                // position plus the bounds centre offset.
                SpotlightEffect.m_spotlightPosition = Camera.Camera.WorldToViewportPoint(PlayerVehicleController.transform.position + PlayerVehicleController.LocalBounds.center);
                // Viewport y starts at the bottom, so it is flipped to a top-based coordinate; for
                // example, 0.3 becomes 0.7.
                SpotlightEffect.m_spotlightPosition.y = 1.0f - SpotlightEffect.m_spotlightPosition.y;
            }
        }

        /// <summary>
        /// Waits one frame, then checks each frame until PlayClipsManager stops playing, and only
        /// then raises the given end-of-level event.
        /// </summary>
        IEnumerator CoLevelEnded(EventHub ev)
        {
            yield return null;
            yield return new WaitUntil(() =>
            {
                return !PlayClipsManager.Instance.IsPlaying();
            });
            ev.Invoke();
        }

        public void NotifyTutorialEnded()
        {
            // Read on the next condition check, where it takes precedence over every other status.
            m_tutorialEnded = true;
        }

        public void NotifyEnteredInstantDeathTrigger()
        {
            // Ignored entirely when instant death triggers are disabled in the user settings.
            if (UserSettings.m_instantDeathTriggersEnabled)
                m_instantDeathTriggerWasEntered = true;
        }

        public void NotifyFinishLineCrossed(FinishLineController finishLineController)
        {
            // The finish line is notified before the flag is set; the status itself changes on the
            // next condition check.
            finishLineController.NotifyHasBeenCrossed();
            m_finishLineWasCrossed = true;
        }

        /// <summary>
        /// Maps an ending to the result string sent with the level tracking call; Playing and
        /// TutorialEnded yield an empty string.
        /// </summary>
        private string GetResultFromGameStatus(GameStatus gameStatus)
        {
            string result = string.Empty;
            switch (gameStatus)
            {
                case GameStatus.FinishLineCrossed:
                case GameStatus.BossKilled:
                    result = "Win";
                    break;
                case GameStatus.VehicleDestroyed:
                    result = "VehicleDestroyed";
                    break;
                case GameStatus.OutOfFuel:
                    result = "OutOfFuel";
                    break;
                case GameStatus.FlippedOver:
                    result = "FlippedOver";
                    break;
                case GameStatus.EnteredInstantDeathTrigger:
                    result = "EnteredInstantDeathTrigger";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Timers are updated before any status is chosen, and the first matching branch wins.
        /// </summary>
        private void CheckVictoryAndLossConditions()
        {
            // The fuel timer counts continuous seconds without fuel; with a maximum duration of 3,
            // the loss triggers after 3 uninterrupted seconds.
            if (PlayerVehicleController.IsOutOfFuel)
                m_outOfFuelTimer += Time.deltaTime;
            else
                m_outOfFuelTimer = 0.0f;

            // Only counts while the vehicle is both flipped over and at or below the configured
            // speed, so a vehicle still sliding upside down is not timed.
            if(PlayerVehicleController.VehiclePhysics.FlippedOver && PlayerVehicleController.VehiclePhysics.WorldVelocity.magnitude <= SynoRoRoot.AppSettings.m_victoryAndLossConditions.flippedOverMaxSpeed)
            {
                m_flippedOverTimer += Time.deltaTime;
            }
            else
                m_flippedOverTimer = 0.0f;

            // Priority runs tutorial end, finish line, destroyed, out of fuel, flipped, instant
            // death, then boss killed; crossing the finish line on the same frame the vehicle is
            // destroyed counts as a win.
            if (m_tutorialEnded) m_gameStatus = GameStatus.TutorialEnded;
            // Victory conditions.
            else if (m_finishLineWasCrossed)
                m_gameStatus = GameStatus.FinishLineCrossed;
            // Loss conditions.
            else if (UserSettings.m_vehicleDestroyedEnabled && PlayerVehicleController.VehicleDamage != null && PlayerVehicleController.VehicleDamage.IsDestroyed)
                m_gameStatus = GameStatus.VehicleDestroyed;
            else if (UserSettings.m_outOfFuelEnabled && PlayerVehicleController.IsOutOfFuel && m_outOfFuelTimer >= SynoRoRoot.AppSettings.m_victoryAndLossConditions.outOfFuelMaxDuration)
                m_gameStatus = GameStatus.OutOfFuel;
            else if (UserSettings.m_flippedOverEnabled && m_flippedOverTimer >= SynoRoRoot.AppSettings.m_victoryAndLossConditions.flippedOverMaxDuration)
                m_gameStatus = GameStatus.FlippedOver;
            else if (m_instantDeathTriggerWasEntered)
                m_gameStatus = GameStatus.EnteredInstantDeathTrigger;
            else if (m_bossWasKilled)
                m_gameStatus = GameStatus.BossKilled;

        }

        /// <summary>
        /// This method returns a number representing the player progress in the level.
        /// The progress percentage is calculated based on how far the player has advanced
        /// in the level. This value is clamped to the starting point and end of the level,
        /// and it returns a normalized number from 0.0 to 1.0.
        ///
        /// Optionally, this method takes the BossController into account when calculating
        /// the player progress. In a level with a boss character, the progress percentage
        /// will not be greater than a certain configured value if the player did not kill the boss
        /// yet.
        /// </summary>
        public float CalculatePlayerProgress()
        {
            // Calculate progress based on vehicle position.
            float playerProgress = 0.0f;
            // Without an end-of-level marker, progress stays at 0.
            if (m_endOfLevelMarker != null)
            {
                float startPosX = m_startingPoint.transform.position.x;
                float endPosX = m_endOfLevelMarker.transform.position.x;
                // Clamped so that positions before the start give 0 and positions past the marker
                // give the end value.
                float playerPosX = Mathf.Clamp(PlayerVehicleController.transform.position.x, startPosX, endPosX);

                // Calculate player progress. Check if the level has a boss character.
                if (m_bossController != null)
                {
                    // Until the boss is active, position fills only the range 0 to this cap; for
                    // example, a cap of 0.8 at the halfway point gives 0.4.
                    float maxProgressBeforeBossFight = SynoRoRoot.AppSettings.m_playerProgressUpToBossFight;
                    // Once the boss is active, progress is the cap plus the damage fraction of the
                    // rest; for example, a cap of 0.8 and a boss with 50 of 200 health left gives
                    // 0.8 + 0.2 × 0.75 = 0.95. Mathf.Lerp clamps its fraction to 0..1.
                    if (!m_bossController.isActiveAndEnabled)
                        playerProgress = Mathf.Lerp(0.0f, maxProgressBeforeBossFight, (playerPosX - startPosX) / (endPosX - startPosX));
                    else
                        playerProgress = maxProgressBeforeBossFight + Mathf.Lerp(0.0f, 1.0f - maxProgressBeforeBossFight, (m_bossController.HealthDefinition.Health - m_bossController.Health) / m_bossController.HealthDefinition.Health);
                }
                else
                    playerProgress = Mathf.Lerp(0.0f, 1.0f, (playerPosX - startPosX) / (endPosX - startPosX));
            }
            // The result is 0 when there is no marker, and otherwise a value from 0 to 1.
            return playerProgress;
        }

        public void CreateDroppableItem(Vector3 position)
        {
            // Passes the camera transform along with the drop position to the items factory.
            m_itemsFactory.DropItem(position, Camera.transform);
        }

        /// <summary>
        /// A time scale of 0 also freezes Time.deltaTime, so the fuel and flip timers do not
        /// advance while paused.
        /// </summary>
        public void PauseGame(bool pause)
        {
            PlayerVehicleController.VehicleInput.InputEnabled = !pause;
            // Resuming always sets the time scale to exactly 1, not to any earlier value.
            Time.timeScale = (pause) ? 0 : 1;
            IsPaused = pause;

            if (IsPaused)
            {
                if (SynoRoRoot.AppSettings.m_audioPausedSnapshot != null)
                {
                    SynoRoRoot.AppSettings.m_audioPausedSnapshot.TransitionTo(0.0f);
                }
            } else
            {
                if (SynoRoRoot.AppSettings.m_audioGameplaySnapshot != null)
                {
                    SynoRoRoot.AppSettings.m_audioGameplaySnapshot.TransitionTo(0.0f);
                }
            }
        }

        public void SetDroppableItemsSettings(DroppableItemsSettings settings)
        {
            // Null settings or an empty item list are ignored, and the factory keeps whatever
            // settings it already had.
            if(settings != null && settings.itemsSettings.Length > 0)
                m_itemsFactory.SetSettings(settings);
        }

        public void RegisterEnemy(EnemyController enemyController)
        {
            // The HashSet ignores duplicates, so re-registering the same enemy fires EnemyAppeared
            // again with an unchanged count.
            Enemies.Add(enemyController);

            // Listeners receive the number of tracked enemies including the new one.
            m_enemyAppeared.Invoke(Enemies.Count);
        }

        public void UnregisterEnemy(EnemyController enemyController)
        {
            // Update also drops destroyed enemies each frame, so enemies that never unregister are
            // still removed.
            Enemies.Remove(enemyController);
        }

        public void ConfigureBoss(BossController boss)
        {
            // The boss's events are initialised before any listener is added.
            m_bossController = boss;
            m_bossController.InitEvents();

            m_bossController.Ev_appear.AddListener(() =>
            {
                UIEvents.GameplayEvents.BossAppear.Invoke();
                // Forwards the appearance to the UI first, then to this controller's own
                // BossAppeared listeners.
                BossAppeared.Invoke();
            });

            m_bossController.Ev_die.AddListener(() =>
            {
                UIEvents.GameplayEvents.BossDie.Invoke();
                // A death event counts as a kill only when health has reached zero; the status
                // becomes BossKilled on the next condition check, if no higher-priority condition
                // applies.
                if (m_bossController.Health <= 0) m_bossWasKilled = true;
            });

            m_bossController.Ev_hit.AddListener((value) =>
            {
                // Update boss health bar.
                UIEvents.GameplayEvents.BossLifeChange.Invoke(value);
            });
        }
    }
}
