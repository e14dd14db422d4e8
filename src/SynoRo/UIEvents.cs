/*
 * Pairs inspector-editable UnityEvents with static event hubs, so UI wired in the editor and code
 * that knows only the static hubs meet in one place. Events are grouped into nested serializable
 * classes. In each group, a field ending in Ev lives on the component, and a static field with the
 * same base name and payload type is shared by all instances. Awake hands each pair to one
 * EventBinder and OnDestroy releases them through it. Start then pushes initial coins, equipped
 * items, settings and version strings to the Ev listeners, but only once root initialization has
 * succeeded.
 */
using FENVEVEX;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SynoRo
{
    public class UIEvents : MonoBehaviour
    {
        /// <summary>
        /// Holds every binding made in Awake; OnDestroy releases them through this same instance,
        /// and it is never reassigned.
        /// </summary>
        EventBinder binder = new EventBinder();

        /// <summary>
        /// SerializeField shows this private group in the inspector and saves its listeners with
        /// the scene or prefab. The initializer keeps the group non-null on a freshly added
        /// component; the same holds for every group below.
        /// </summary>
        [SerializeField]
        private InputEvents inputEvents = new InputEvents();

        [SerializeField]
        private HUDEvents hudEvents = new HUDEvents();

        [SerializeField]
        private GameplayEvents gameplayEvents = new GameplayEvents();

        [SerializeField]
        private SpinnerEvents spinnerEvents = new SpinnerEvents();

        [SerializeField]
        private ShopEvents shopEvents = new ShopEvents();

        [SerializeField]
        private InventoryEvents inventoryEvents = new InventoryEvents();

        [SerializeField]
        private ConfigurationEvents configurationEvents = new ConfigurationEvents();

        [SerializeField]
        private StartScreenEvents startScreenEvents = new StartScreenEvents();

        [SerializeField]
        private CheatsEvents cheatsEvents = new CheatsEvents();

        [SerializeField]
        private DiscoveryEvents discoveryEvents = new DiscoveryEvents();
        
        /// <summary>
        /// Payloads differ per event: landings and flips carry an int, boss life carries a float,
        /// and level progress, time and current level carry strings. The rest carry nothing, and
        /// each static hub uses its Ev field's payload type.
        /// </summary>
        [Serializable]
        public class GameplayEvents
        {
            // Motorbike
            public IntEvent GoodLandingEv = new IntEvent();
            public IntEvent FrontFlipEv = new IntEvent();
            public IntEvent BackFlipEv = new IntEvent();

            public UnityEvent LevelFinishedEv = new UnityEvent();
            public UnityEvent DemoFinishedEv = new UnityEvent();
            public UnityEvent GameOverFuelEv = new UnityEvent();
            public UnityEvent GameOverOtherEv = new UnityEvent();

            public UnityEvent BossAppearEv = new UnityEvent();
            public UnityEvent BossDieEv = new UnityEvent();

            public FloatEvent BossLifeChangeEv = new FloatEvent();

            public StringEvent LevelProgressEv = new StringEvent();

            public UnityEvent GameBeginEv = new UnityEvent();
            public UnityEvent GameCompletedEv = new UnityEvent();
            public StringEvent LevelTimeEv = new StringEvent();
            public StringEvent CurrentLevelEv = new StringEvent();
            // Common
            public static IntEventHub GoodLanding = new IntEventHub();
            public static IntEventHub FrontFlip = new IntEventHub();
            public static IntEventHub BackFlip = new IntEventHub();

            public static EventHub LevelFinished = new EventHub();
            public static EventHub DemoFinished = new EventHub();
            public static EventHub GameOverFuel = new EventHub();
            public static EventHub GameOverOther = new EventHub();

            public static EventHub BossAppear = new EventHub();
            public static EventHub BossDie = new EventHub();

            public static FloatEventHub BossLifeChange = new FloatEventHub();

            public static StringEventHub LevelProgress = new StringEventHub();

            public static EventHub GameBegin = new EventHub();
            public static EventHub GameCompleted = new EventHub();
            public static StringEventHub LevelTime = new StringEventHub();
            public static StringEventHub CurrentLevel = new StringEventHub();
        }

        /// <summary>
        /// Fuel and turbo changes carry floats, while coins, health and the two critical warnings
        /// carry strings. Start, for example, converts the coin count with ToString before invoking
        /// TotalCoinsChangeEv.
        /// </summary>
        [Serializable]
        public class HUDEvents
        {
            public StringEvent GameCoinsChangeEv = new StringEvent();
            public StringEvent TotalCoinsChangeEv = new StringEvent();

            public FloatEvent FuelChangeEv = new FloatEvent();
            public StringEvent FuelCriticalEv = new StringEvent();

            public StringEvent HealthChangeEv = new StringEvent();

            public FloatEvent TurboChangeEv = new FloatEvent();
            public StringEvent TurboCriticalEv = new StringEvent();

            public UnityEvent TutorialBeginEv = new UnityEvent();

            public static StringEventHub GameCoinsChange = new StringEventHub();
            public static StringEventHub TotalCoinsChange = new StringEventHub();

            public static FloatEventHub FuelChange = new FloatEventHub();
            public static StringEventHub FuelCritical = new StringEventHub();

            public static StringEventHub HealthChange = new StringEventHub();

            public static FloatEventHub TurboChange = new FloatEventHub();
            public static StringEventHub TurboCritical = new StringEventHub();

            public static EventHub TutorialBegin = new EventHub();
        }

        /// <summary>
        /// Accelerator, brake and turbo changes, each with an int payload. This TurboChange hub is
        /// a separate static from HUDEvents.TurboChange, which carries a float, so always qualify
        /// it by its class.
        /// </summary>
        [Serializable]
        public class InputEvents
        {
            public IntEvent AcceleratorChangeEv = new IntEvent();
            public IntEvent BrakeChangeEv = new IntEvent();
            public IntEvent TurboChangeEv = new IntEvent();

            public static IntEventHub AcceleratorChange = new IntEventHub();
            public static IntEventHub BrakeChange = new IntEventHub();
            public static IntEventHub TurboChange = new IntEventHub();
        }

        /// <summary>
        /// Show and hide, progress as a float, message as a string, and block and unblock of input,
        /// each a separate event pair.
        /// </summary>
        [Serializable]
        public class SpinnerEvents
        {
            public UnityEvent ShowSpinnerEv = new UnityEvent();
            public UnityEvent HideSpinnerEv = new UnityEvent();
            public FloatEvent ProgressValueEv = new FloatEvent();
            public StringEvent ProgressMessageEv = new StringEvent();
            public UnityEvent BlockInputEv = new UnityEvent();
            public UnityEvent UnblockInputEv = new UnityEvent();

            public static EventHub ShowSpinner = new EventHub();
            public static EventHub HideSpinner = new EventHub();
            public static FloatEventHub ProgressValue = new FloatEventHub();
            public static StringEventHub ProgressMessage = new StringEventHub();
            public static EventHub BlockInput = new EventHub();
            public static EventHub UnblockInput = new EventHub();
        }

        /// <summary>
        /// GameFinished and GameOver here are separate hubs from the game-over events in
        /// GameplayEvents, so raising one does not raise the other.
        /// </summary>
        [Serializable]
        public class ShopEvents
        {
            public UnityEvent OpenShopEv = new UnityEvent();
            public UnityEvent ItemsGiftEv = new UnityEvent();

            public StringEvent UpdateVehiclesPriceEv = new StringEvent();
            public StringEvent UpdateWeaponsPriceEv = new StringEvent();
            public StringEvent UpdateOutfitsPriceEv = new StringEvent();

            public StringEvent ButtonVehiclesStateEv = new StringEvent();
            public StringEvent ButtonWeaponsStateEv = new StringEvent();
            public StringEvent ButtonOutfitsStateEv = new StringEvent();

            /// <summary>
            /// Three numbered reward slots, each bound to its own hub; ShowItemsReward carries no
            /// payload.
            /// </summary>
            public StringEvent ItemReward1Ev = new StringEvent();
            public StringEvent ItemReward2Ev = new StringEvent();
            public StringEvent ItemReward3Ev = new StringEvent();
            public UnityEvent ShowItemsRewardEv = new UnityEvent();

            public UnityEvent GameFinishedEv = new UnityEvent();
            public UnityEvent GameOverEv = new UnityEvent();

            public static EventHub OpenShop = new EventHub();
            public static EventHub ItemsGift = new EventHub();

            public static StringEventHub UpdateVehiclesPrice = new StringEventHub();
            public static StringEventHub UpdateWeaponsPrice = new StringEventHub();
            public static StringEventHub UpdateOutfitsPrice = new StringEventHub();

            public static StringEventHub ButtonVehiclesState = new StringEventHub();
            public static StringEventHub ButtonWeaponsState = new StringEventHub();
            public static StringEventHub ButtonOutfitsState = new StringEventHub();

            public static StringEventHub ItemReward1 = new StringEventHub();
            public static StringEventHub ItemReward2 = new StringEventHub();
            public static StringEventHub ItemReward3 = new StringEventHub();
            public static EventHub ShowItemsReward = new EventHub();

            public static EventHub GameFinished = new EventHub();
            public static EventHub GameOver = new EventHub();
        }

        /// <summary>
        /// Each carries a string. Start sends PersistentData.VehicleSelected, WeaponSelected and
        /// OutfitSelected through these when a game ID is set and the database is ready.
        /// </summary>
        [Serializable]
        public class InventoryEvents
        {
            public StringEvent EquipVehicleEv = new StringEvent();
            public StringEvent EquipWeaponEv = new StringEvent();
            public StringEvent EquipOutfitEv = new StringEvent();

            public static StringEventHub EquipVehicle = new StringEventHub();
            public static StringEventHub EquipWeapon = new StringEventHub();
            public static StringEventHub EquipOutfit = new StringEventHub();
        }

        /// <summary>
        /// All eight carry strings. Start sends the four toggles as "on" or "off", the ranking
        /// type, the game and bundle version strings, and the formatted premium price.
        /// </summary>
        [Serializable]
        public class ConfigurationEvents
        {
            public StringEvent InitMusicEv = new StringEvent();
            public StringEvent InitSoundEv = new StringEvent();
            public StringEvent InitPreserveBatteryEv = new StringEvent();
            public StringEvent InitPlayClipsEnabledEv = new StringEvent();
            public StringEvent RankingConfigEv = new StringEvent();
            public StringEvent VersionStringEv = new StringEvent();
            public StringEvent BundleVersionStringEv = new StringEvent();
            public StringEvent PremiumPriceStringEv = new StringEvent();

            public static StringEventHub InitMusic = new StringEventHub();
            public static StringEventHub InitSound = new StringEventHub();
            public static StringEventHub InitPreserveBattery = new StringEventHub();
            public static StringEventHub InitPlayClipsEnabled = new StringEventHub();
            public static StringEventHub RankingConfig = new StringEventHub();
            public static StringEventHub VersionString = new StringEventHub();
            public static StringEventHub BundleVersionString = new StringEventHub();
            public static StringEventHub PremiumPriceString = new StringEventHub();
        }

        /// <summary>
        /// Neither event carries a payload, and Start never invokes them.
        /// </summary>
        [Serializable]
        public class StartScreenEvents
        {
            public UnityEvent DiscoveryStartEv = new UnityEvent();
            public UnityEvent OpenRestorePurchasesScreenEv = new UnityEvent();

            public static EventHub DiscoveryStart = new EventHub();
            public static EventHub OpenRestorePurchasesScreen = new EventHub();
        }

        /// <summary>
        /// Start invokes DemoCheatEv only when UserSettings.m_isDemo is set.
        /// </summary>
        [Serializable]
        public class CheatsEvents
        {
            public UnityEvent DemoCheatEv = new UnityEvent();

            public static EventHub DemoCheat = new EventHub();
        }

        /// <summary>
        /// OpenLanding and StartGame carry a string, while Refresh and Reload carry nothing.
        /// </summary>
        [Serializable]
        public class DiscoveryEvents
        {
            public StringEvent OpenLandingEv = new StringEvent();
            public StringEvent StartGameEv = new StringEvent();
            public UnityEvent RefreshEv = new UnityEvent();
            public UnityEvent ReloadEv = new UnityEvent();

            public static StringEventHub OpenLanding = new StringEventHub();
            public static StringEventHub StartGame = new StringEventHub();
            public static EventHub Refresh = new EventHub();
            public static EventHub Reload = new EventHub();
            
        }

        /// <summary>
        /// Awake runs before the Start of objects loaded with this one, so the pairs are bound
        /// before this Start or theirs invokes anything.
        /// </summary>
        void Awake()
        {
            // Kept ahead of the bindings so it completes before any hub is handed to the binder.
            StaticConstruct.ForceInit ();

            // Each call passes a component Ev field with the static hub of the same base name and
            // payload type. A new event needs both fields in its group and a line here; otherwise
            // it stays unconnected and OnDestroy has nothing to release for it.
            binder.BindEvents(hudEvents.FuelChangeEv, HUDEvents.FuelChange);
            binder.BindEvents(hudEvents.GameCoinsChangeEv, HUDEvents.GameCoinsChange);
            binder.BindEvents(hudEvents.HealthChangeEv, HUDEvents.HealthChange);
            binder.BindEvents(hudEvents.FuelCriticalEv, HUDEvents.FuelCritical);
            binder.BindEvents(hudEvents.TotalCoinsChangeEv, HUDEvents.TotalCoinsChange);
            binder.BindEvents(hudEvents.TurboChangeEv, HUDEvents.TurboChange);
            binder.BindEvents(hudEvents.TurboCriticalEv, HUDEvents.TurboCritical);
            binder.BindEvents(hudEvents.TutorialBeginEv, HUDEvents.TutorialBegin);

            // Boss events: appear and die carry nothing, and life change carries a float.
            binder.BindEvents(gameplayEvents.BossAppearEv, GameplayEvents.BossAppear);
            binder.BindEvents(gameplayEvents.BossDieEv, GameplayEvents.BossDie);
            binder.BindEvents(gameplayEvents.BossLifeChangeEv, GameplayEvents.BossLifeChange);

            // Fuel and other game-over causes are separate pairs, so a listener that should react
            // to any game over must subscribe to both.
            binder.BindEvents(gameplayEvents.GameOverFuelEv, GameplayEvents.GameOverFuel);
            binder.BindEvents(gameplayEvents.GameOverOtherEv, GameplayEvents.GameOverOther);

            binder.BindEvents(gameplayEvents.GoodLandingEv, GameplayEvents.GoodLanding);
            binder.BindEvents(gameplayEvents.FrontFlipEv, GameplayEvents.FrontFlip);
            binder.BindEvents(gameplayEvents.BackFlipEv, GameplayEvents.BackFlip);
            binder.BindEvents(gameplayEvents.LevelFinishedEv, GameplayEvents.LevelFinished);
            binder.BindEvents(gameplayEvents.LevelProgressEv, GameplayEvents.LevelProgress);
            binder.BindEvents(gameplayEvents.GameBeginEv, GameplayEvents.GameBegin);
            binder.BindEvents(gameplayEvents.GameCompletedEv, GameplayEvents.GameCompleted);
            binder.BindEvents(gameplayEvents.LevelTimeEv, GameplayEvents.LevelTime);
            binder.BindEvents(gameplayEvents.CurrentLevelEv, GameplayEvents.CurrentLevel);
            binder.BindEvents(gameplayEvents.DemoFinishedEv, GameplayEvents.DemoFinished);

            // Input pairs are bound like the rest, though Start never invokes them.
            binder.BindEvents(inputEvents.AcceleratorChangeEv, InputEvents.AcceleratorChange);
            binder.BindEvents(inputEvents.BrakeChangeEv, InputEvents.BrakeChange);
            binder.BindEvents(inputEvents.TurboChangeEv, InputEvents.TurboChange);

            binder.BindEvents(spinnerEvents.ShowSpinnerEv, SpinnerEvents.ShowSpinner);
            binder.BindEvents(spinnerEvents.HideSpinnerEv, SpinnerEvents.HideSpinner);
            binder.BindEvents(spinnerEvents.ProgressValueEv, SpinnerEvents.ProgressValue);
            binder.BindEvents(spinnerEvents.ProgressMessageEv, SpinnerEvents.ProgressMessage);
            binder.BindEvents(spinnerEvents.BlockInputEv, SpinnerEvents.BlockInput);
            binder.BindEvents(spinnerEvents.UnblockInputEv, SpinnerEvents.UnblockInput);

            // All fourteen shop pairs are bound here, from OpenShop through GameOver.
            binder.BindEvents(shopEvents.OpenShopEv, ShopEvents.OpenShop);
            binder.BindEvents(shopEvents.ItemsGiftEv, ShopEvents.ItemsGift);

            binder.BindEvents(shopEvents.UpdateVehiclesPriceEv, ShopEvents.UpdateVehiclesPrice);
            binder.BindEvents(shopEvents.UpdateWeaponsPriceEv, ShopEvents.UpdateWeaponsPrice);
            binder.BindEvents(shopEvents.UpdateOutfitsPriceEv, ShopEvents.UpdateOutfitsPrice);

            binder.BindEvents(shopEvents.ButtonVehiclesStateEv, ShopEvents.ButtonVehiclesState);
            binder.BindEvents(shopEvents.ButtonWeaponsStateEv, ShopEvents.ButtonWeaponsState);
            binder.BindEvents(shopEvents.ButtonOutfitsStateEv, ShopEvents.ButtonOutfitsState);

            binder.BindEvents(shopEvents.ItemReward1Ev, ShopEvents.ItemReward1);
            binder.BindEvents(shopEvents.ItemReward2Ev, ShopEvents.ItemReward2);
            binder.BindEvents(shopEvents.ItemReward3Ev, ShopEvents.ItemReward3);
            binder.BindEvents(shopEvents.ShowItemsRewardEv, ShopEvents.ShowItemsReward);

            binder.BindEvents(shopEvents.GameFinishedEv, ShopEvents.GameFinished);
            binder.BindEvents(shopEvents.GameOverEv, ShopEvents.GameOver);

            // Bound before Start pushes the saved selections through these Ev fields.
            binder.BindEvents(inventoryEvents.EquipVehicleEv, InventoryEvents.EquipVehicle);
            binder.BindEvents(inventoryEvents.EquipWeaponEv, InventoryEvents.EquipWeapon);
            binder.BindEvents(inventoryEvents.EquipOutfitEv, InventoryEvents.EquipOutfit);

            // Bound before Start sends the settings through these Ev fields.
            binder.BindEvents(configurationEvents.InitMusicEv, ConfigurationEvents.InitMusic);
            binder.BindEvents(configurationEvents.InitSoundEv, ConfigurationEvents.InitSound);
            binder.BindEvents(configurationEvents.InitPreserveBatteryEv, ConfigurationEvents.InitPreserveBattery);
            binder.BindEvents(configurationEvents.InitPlayClipsEnabledEv, ConfigurationEvents.InitPlayClipsEnabled);
            binder.BindEvents(configurationEvents.RankingConfigEv, ConfigurationEvents.RankingConfig);
            binder.BindEvents(configurationEvents.VersionStringEv, ConfigurationEvents.VersionString);
            binder.BindEvents(configurationEvents.BundleVersionStringEv, ConfigurationEvents.BundleVersionString);
            binder.BindEvents(configurationEvents.PremiumPriceStringEv, ConfigurationEvents.PremiumPriceString);

            binder.BindEvents(startScreenEvents.DiscoveryStartEv, StartScreenEvents.DiscoveryStart);
            binder.BindEvents(startScreenEvents.OpenRestorePurchasesScreenEv, StartScreenEvents.OpenRestorePurchasesScreen);

            binder.BindEvents(cheatsEvents.DemoCheatEv, CheatsEvents.DemoCheat);

            binder.BindEvents(discoveryEvents.OpenLandingEv, DiscoveryEvents.OpenLanding);
            binder.BindEvents(discoveryEvents.StartGameEv, DiscoveryEvents.StartGame);

            binder.BindEvents(discoveryEvents.RefreshEv, DiscoveryEvents.Refresh);
            // The last pair; UnBindAllEvents in OnDestroy covers every pair without listing them
            // again.
            binder.BindEvents(discoveryEvents.ReloadEv, DiscoveryEvents.Reload);
        }


        /// <summary>
        /// Invokes the Ev fields directly; this runs after every Awake, so all pairs are already
        /// bound.
        /// </summary>
        void Start()
        {
            // When root initialization failed, none of the values below are sent.
            if (!SynoRoRoot.InitOk)
            {
                return;
            }

            // Coins need a game ID, and the equipment also needs the database ready. With a game
            // ID but no database, only the coin total goes out.
            if (!String.IsNullOrEmpty(SynoRoRoot.GameID))
            {
                hudEvents.TotalCoinsChangeEv.Invoke(PersistentData.Coins.ToString());

                if (DB.DBReady)
                {
                    inventoryEvents.EquipVehicleEv.Invoke(PersistentData.VehicleSelected);
                    inventoryEvents.EquipWeaponEv.Invoke(PersistentData.WeaponSelected);
                    inventoryEvents.EquipOutfitEv.Invoke(PersistentData.OutfitSelected);
                }
            }

            // Independent of the game ID check above; it only needs initialization to have
            // succeeded.
            if (UserSettings.m_isDemo)
            {
                cheatsEvents.DemoCheatEv.Invoke();
            }

            // Booleans become the strings "on" or "off" because these events carry strings; for
            // example, sound effects enabled sends "on".
            configurationEvents.InitSoundEv.Invoke(PersistentData.SoundFxCfg ? "on" : "off");
            configurationEvents.InitMusicEv.Invoke(PersistentData.MusicCfg ? "on" : "off");
            configurationEvents.InitPreserveBatteryEv.Invoke(PersistentData.PreserveBattery ? "on" : "off");
            configurationEvents.InitPlayClipsEnabledEv.Invoke(PersistentData.PlayClipsEnabled ? "on" : "off");
            // These settings lines, and the version and price lines after them, run whenever
            // initialization succeeded, with or without a game ID.
            configurationEvents.RankingConfigEv.Invoke(HYRoot.Ranking.RankingType);

            configurationEvents.VersionStringEv.Invoke(SynoRoRoot.GetGameVersionString());
            configurationEvents.BundleVersionStringEv.Invoke(SynoRoRoot.GetBundleVersionString());
            configurationEvents.PremiumPriceStringEv.Invoke(PurchasesManager.GetPremiumIAPPriceWithFormat());
        }


        void OnDestroy()
        {
            // Hands every pair bound in Awake back to the same binder; the hubs are static and
            // outlive this component.
            binder.UnBindAllEvents();
        }
    }
}
