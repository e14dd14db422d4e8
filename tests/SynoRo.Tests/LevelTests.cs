// Playing a level: its objects are built as the Hud and level scenes would hold them, the vehicle, camera and
// weapon as their prefabs would; the physics messages are sent as the engine would send them.
using System;
using System.Collections.Generic;
using System.Reflection;
using FENVEVEX;
using SynoRo.Example;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	public class LevelTests : GameTest
	{
		/// <summary>
		/// Each relayed Hud event is recorded here as its field name without the last two
		/// characters, followed by the argument if there is one, so tests can assert on plain
		/// strings such as "CurrentLevel 3" or "LevelProgress 50 %".
		/// </summary>
		readonly List<string> m_events = new List<string>();
		/// <summary>
		/// Kept so tests can check, by reference, that the level's vehicle skin and driver outfit
		/// reached the spawned vehicle.
		/// </summary>
		Sprite m_skin;
		AnimatorOverrideController m_outfitSkin;

		/// <summary>
		/// UserSettings and SynoRoRoot are static, so they outlive each test; this puts the four
		/// loss switches back on and clears the last level so the next test starts from the
		/// defaults.
		/// </summary>
		public override void Dispose()
		{
			UserSettings.m_outOfFuelEnabled = UserSettings.m_flippedOverEnabled = UserSettings.m_instantDeathTriggersEnabled = UserSettings.m_vehicleDestroyedEnabled = true;
			SynoRoRoot.LastLevelPlayed = 0;
		}

		/// <summary>
		/// Writes a field through reflection so private serialized fields can be filled as the
		/// inspector would; GetField returns null for a wrong name, and SetValue on that null
		/// throws a NullReferenceException.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		static GameObject Child(GameObject parent, string name, params System.Type[] components)
		{
			GameObject go = new GameObject(name, components);
			// With worldPositionStays false the child keeps its local zero, so it sits on its
			// parent's origin.
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>
		/// Builds a trigger box at a world position and adds T to it; tests then reach it by name
		/// through Find and send OnTriggerEnter2D themselves.
		/// </summary>
		static T Trigger<T>(string name, Vector3 position) where T : Component
		{
			GameObject go = new GameObject(name, typeof(BoxCollider2D));
			go.GetComponent<BoxCollider2D>().isTrigger = true;
			go.transform.position = position;
			return go.AddComponent<T>();
		}

		static Sprite NewSprite()
		{
			return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Builds a seat child named after its role, holding a passenger with a Rigidbody2D, a
		/// PassengerController and a Visuals Animator, where the outfit's animator override is
		/// later expected.
		/// </summary>
		static Seat NewSeat(GameObject vehicle, SeatRole role)
		{
			Seat seat = Child(vehicle, role + "Seat").AddComponent<Seat>();
			GameObject passenger = Child(seat.gameObject, role.ToString(), typeof(Rigidbody2D));
			PassengerController controller = passenger.AddComponent<PassengerController>();
			controller.m_visualsRoot = Child(passenger, "Visuals", typeof(Animator));
			// Only the influencer is armed: an aiming arm whose shooter targets enemies, with a
			// Hand transform as spawn point, where the level's weapon is expected to appear.
			if (role == SeatRole.Influencer)
			{
				GameObject arm = Child(passenger, "Arm", typeof(Animator));
				ShooterController shooter = arm.AddComponent<ShooterController>();
				shooter.m_targetCategory = ShooterController.TargetCategory.Enemies;
				shooter.m_weaponSpawnPoint = Child(arm, "Hand").transform;
				controller.m_aimingGameObject = arm;
				controller.m_aimingJoint = arm.AddComponent<RotatingWeightAnimation>();
			}
			// The seat's role and passenger are private fields, so they are set by reflection.
			Set(seat, "m_seatRole", role);
			Set(seat, "m_passenger", controller);
			return seat;
		}

		// The vehicle as its prefab holds it: body part, two seats (driver, influencer with a shooter).
		static VehicleController VehiclePrefab()
		{
			return Player.BuildPrefab(() =>
			{
				GameObject vehicle = new GameObject("Vehicle", typeof(Rigidbody2D), typeof(BoxCollider2D));
				VehicleController controller = vehicle.AddComponent<VehicleController>();
				// A capacity of 3 is what the loss and HUD tests count against, e.g. fuel is
				// expected to stay at 3 when out of fuel is switched off.
				controller.m_fuelCapacity = 3;
				vehicle.AddComponent<VehiclePhysics>();
				vehicle.AddComponent<VehicleInput>();
				vehicle.AddComponent<VehicleAudio>();
				VehicleDamage damage = vehicle.AddComponent<VehicleDamage>();
				GameObject body = Child(vehicle, "Body", typeof(SpriteRenderer), typeof(Rigidbody2D));
				body.GetComponent<SpriteRenderer>().sprite = NewSprite();
				// The body's own life of 100 is expected to be replaced by the customization's 50
				// in Play.
				damage.m_lifeDeterminedByPart = body.AddComponent<DamageablePart>();
				damage.m_lifeDeterminedByPart.m_life = 100;
				damage.m_vehicle = controller;
				controller.m_pointsOfInterest = new[] { Child(vehicle, "Front").transform, body.transform, Child(vehicle, "Back").transform, Child(vehicle, "Landing").transform };
				// Seats go in driver first, then influencer; tests look them up by role through
				// Seats.
				Set(controller, "m_seats", new[] { NewSeat(vehicle, SeatRole.Driver), NewSeat(vehicle, SeatRole.Influencer) });
				return vehicle;
			}).GetComponent<VehicleController>();
		}

		static FollowCamera CameraPrefab(CameraSettings settings)
		{
			return Player.BuildPrefab(() =>
			{
				GameObject camera = new GameObject("GameplayCamera", typeof(Camera));
				// Camera sits at z -10, in front of the level's objects at z 0.
				camera.transform.position = new Vector3(0, 0, -10);
				FollowCamera follow = camera.AddComponent<FollowCamera>();
				Set(follow, "m_settings", settings);
				follow.m_aspectRatioCorrector = Child(camera, "AspectRatioCorrector").transform;
				camera.AddComponent<SpotlightEffect>();
				return camera;
			}).GetComponent<FollowCamera>();
		}

		// The Hud scene: the UI event bridge, whose events the widgets would show (here: recorded), and the UI actions.
		void BuildHud()
		{
			// UIActions receives the pause buttons' calls; UIEvents holds the event groups that
			// are recorded below.
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			UIEvents events = new GameObject("UIEvents").AddComponent<UIEvents>();
			// The result screen starts inactive and is switched on by any of the three end events;
			// the RateMessage on it is what the win theory expects to open a rating dialog.
			GameObject result = new GameObject("ResultScreen", typeof(RateMessage));
			result.SetActive(false);
			UIEvents.GameplayEvents gameplay = Host.SerializedField<UIEvents.GameplayEvents>(events, "gameplayEvents");
			foreach (UnityEvent end in new[] { gameplay.LevelFinishedEv, gameplay.GameCompletedEv, gameplay.DemoFinishedEv })
			{
				// A persistent listener, as one wired in the inspector would be, turns the result
				// screen on.
				end.AddPersistentListener(result, "SetActive", true);
			}
			foreach (bool pause in new[] { true, false })
			{
				// Two buttons, Pause calling PauseGame(true) and Resume calling PauseGame(false),
				// found by name in the pause test.
				new GameObject(pause ? "Pause" : "Resume", typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(actions, "PauseGame", pause);
			}
			// Every public event field of both groups gets a recorder; the field name minus its
			// last two characters becomes the event name, e.g. "LevelFinishedEv" gives
			// "LevelFinished".
			foreach (string group in new[] { "gameplayEvents", "hudEvents" })
			{
				object hubs = Host.SerializedField<object>(events, group);
				foreach (FieldInfo f in hubs.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					string name = f.Name.Substring(0, f.Name.Length - 2);
					// Only parameterless, string, float and int events are recorded; events of any
					// other type are skipped by the switch.
					switch (f.GetValue(hubs))
					{
						case UnityEvent e: e.AddListener(() => m_events.Add(name)); break;
						case UnityEvent<string> e: e.AddListener(a => m_events.Add(name + " " + a)); break;
						// Floats are written with at most two decimals, so 0.3 shows as
						// "FuelChange 0.3" and 1 as "TurboChange 1".
						case UnityEvent<float> e: e.AddListener(a => m_events.Add(name + " " + a.ToString("0.##"))); break;
						case UnityEvent<int> e: e.AddListener(a => m_events.Add(name + " " + a)); break;
					}
				}
			}
		}

		// Starts behind the licence check and the catalogue: the Hud scene first (its UIEvents bring the Globals
		// in), then the game set up as StartGame does.
		void Begin()
		{
			// The Hud scene's builder runs the static construction before the Hud objects, so the
			// Globals exist when UIEvents arrives.
			Host.RegisterPrefabs();
			Player.RegisterScene("Hud", () =>
			{
				RunStaticConstruct();
				BuildHud();
			});
			SceneManager.LoadSceneAsync("Hud");
			// Two frames let the single-mode Hud load complete before the orientation is set, and
			// two more let it take effect.
			Player.RunFrames(2);
			SynoRoRoot.ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Landscape;
			Player.RunFrames(2);
			// SetupGame is private and static, so it is reached by reflection; "F0001" is also the
			// prefix of the level and map scene names below.
			typeof(SynoRoRoot).GetMethod("SetupGame", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "F0001" });
		}

		// Loads the level scene as SceneLoader.StartLevel and LoadLevel do; scene builds the level's own objects.
		GameController Play(int level, Action scene = null)
		{
			// Sets both the last level played and the loader's active level, then builds every
			// setting the level scene will read before that scene loads.
			Begin();
			SynoRoRoot.LastLevelPlayed = SynoRoRoot.Loader.ActiveLevel = level;
			m_skin = NewSprite();
			m_outfitSkin = new AnimatorOverrideController();
			CameraSettings cameraSettings = ScriptableObject.CreateInstance<CameraSettings>();
			// Two zoom notches, zoom 1 at speed 0 and zoom 2 at speed 20; the camera test expects
			// 1.5 at speed 10, halfway between them.
			cameraSettings.zoomNotches = new[] { new CameraSettings.ZoomNotch { speed = 0, zoom = 1 }, new CameraSettings.ZoomNotch { speed = 20, zoom = 2 } };
			SynoRoRoot.AppSettings.m_gameplayCameraPrefab = CameraPrefab(cameraSettings);
			// Fuel may be empty for 2 before out of fuel is a loss, and the vehicle may lie
			// flipped for 1 below speed 0.5; the OutOfFuel loss case relies on the first with no
			// other cause.
			SynoRoRoot.AppSettings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 2, flippedOverMaxDuration = 1, flippedOverMaxSpeed = 0.5f };
			VehicleCustomization customization = ScriptableObject.CreateInstance<VehicleCustomization>();
			customization.m_vehiclePrefab = VehiclePrefab();
			// With all three overrides on, the spawned vehicle is expected to get the skin's Body
			// sprite, maxSpeed 30 and main part health 50 instead of the prefab's 100.
			customization.m_overrideVehicleSkin = customization.m_overrideVehiclePhysics = customization.m_overrideVehicleDamage = true;
			customization.m_vehicleSkin = new VehicleSkin { partSprites = new List<VehicleSkin.StringAndSprite> { new VehicleSkin.StringAndSprite { name = "Body", sprite = m_skin } }, wheelSprites = new List<VehicleSkin.StringAndSprite>() };
			customization.m_vehiclePhysicsOverride = new VehiclePhysicsOverride { maxSpeed = 30, neverExceedSpeed = 40, gravityScale = 1, goodLandingHaloParticles = new ParticleSystem[0] };
			customization.m_vehicleDamageOverride.mainPartHealth = 50;
			LevelSettingsData settings = SynoRoRoot.LevelSettings.settings;
			settings.m_vehicleCustomization = customization;
			settings.m_driverOutfit = ScriptableObject.CreateInstance<Outfit>();
			settings.m_driverOutfit.m_skinPerDamageLevel = new[] { m_outfitSkin };
			// The influencer's weapon is a prefab whose definition names are "Gun" and "Standard";
			// the start test expects an instance under the influencer's Hand.
			GunController gun = Player.BuildPrefab(() => new GameObject("Gun", typeof(GunController))).GetComponent<GunController>();
			gun.m_weaponDefinitionName = "Gun";
			gun.m_bulletDefinitionName = "Standard";
			settings.m_influencerWeaponPrefab = gun;
			SynoRoRoot.LevelSettings.settings = settings;
			// D2 pads the number to two digits, e.g. level 3 gives "F0001_Level03" and level 0
			// gives "F0001_Level00".
			string levelScene = "F0001_Level" + level.ToString("D2");
			Player.RegisterScene(levelScene, () =>
			{
				GameController game = new GameObject("GameController").AddComponent<GameController>();
				game.m_startingPoint = new GameObject("Start").transform;
				// The start point is where the vehicle is expected to spawn, (5, 2), and the x
				// origin for progress: with the finish line at 105, a vehicle moved to x 55 is at
				// (55 − 5) / (105 − 5) = 50 %.
				game.m_startingPoint.position = new Vector3(5, 2, 0);
				// Zero gravity keeps the vehicle where a test puts it between frames.
				game.m_gravity = Vector2.zero;
				game.m_levelMusic = new AudioClip("Music", 60);
				game.m_levelAmbience = new AudioClip("Ambience", 60);
				// The pickups lie along the route at x 20, 30 and 40, the death trigger at 80 and
				// the finish at 105; none is reached by driving, since tests send the trigger
				// messages directly.
				Trigger<FinishLineController>("FinishLine", new Vector3(105, 0, 0));
				Trigger<CoinController>("Coin", new Vector3(20, 0, 0));
				Trigger<FuelController>("Fuel", new Vector3(30, 0, 0));
				Trigger<TurboController>("Turbo", new Vector3(40, 0, 0));
				Trigger<Transform>("Death", new Vector3(80, 0, 0)).gameObject.tag = GameController.INSTANT_DEATH_TAG;
				// Ground is the collider the FlippedOver case collides with.
				new GameObject("Ground", typeof(BoxCollider2D));
				// The test's own objects are built last, so they can find GameController and
				// change the settings set above.
				scene?.Invoke();
			});
			// Additive, so the Hud scene and its event recorders stay loaded beside the level.
			SceneManager.LoadSceneAsync(levelScene, LoadSceneMode.Additive);
			Player.Frame();
			// One frame after the load is enough for the level's GameController to be up; its
			// static Instance is returned.
			return GameController.Instance;
		}

		// The saved data as the next launch reads it.
		static void Reload()
		{
			// Swapping in an empty table drops the in-memory values, so LoadSaveGame can only
			// return what was actually saved.
			SetStatic(typeof(PersistentData), "data", new System.Collections.Hashtable());
			PersistentData.LoadSaveGame();
		}

		/// <summary>
		/// GameObject.Find sees only active objects; a missing name throws a
		/// NullReferenceException.
		/// </summary>
		static Collider2D Find(string name)
		{
			return GameObject.Find(name).GetComponent<Collider2D>();
		}

		static Dictionary<string, string> LevelAttempt()
		{
			// Takes the last Level_Attempt entry tracked; with none, FindLast returns a default
			// pair whose Value is null, which the cheat test asserts.
			return HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked.FindLast(e => e.Key == "Level_Attempt").Value;
		}

		[Fact]
		public void LevelStartsWithTheCustomizedVehicleAtTheStartPointArmedFollowedAndWithMusic()
		{
			GameController game = Play(3);

			VehicleController vehicle = game.PlayerVehicleController;
			Assert.Equal(new Vector2(5, 2), (Vector2)vehicle.transform.position);
			Assert.Same(m_skin, vehicle.transform.Find("Body").GetComponent<SpriteRenderer>().sprite);
			Assert.Equal(30, vehicle.VehiclePhysics.m_maxSpeed);
			Assert.Equal(50, vehicle.VehicleDamage.Health);
			Assert.Same(m_outfitSkin, vehicle.Seats[SeatRole.Driver].Passenger.m_visualsRoot.GetComponent<Animator>().runtimeAnimatorController);
			Assert.NotNull(vehicle.Seats[SeatRole.Influencer].Passenger.ShooterController.m_weaponSpawnPoint.GetComponentInChildren<GunController>());
			Assert.Same(vehicle, game.Camera.Target);
			AudioSource[] sounds = game.GetComponentsInChildren<AudioSource>();
			// Only looping sources contribute a name, and the expected order is music first, then
			// ambience.
			Assert.Equal(new[] { "Music", "Ambience" }, Array.ConvertAll(sounds, a => a.loop ? a.clip.name : null));
			// A back flip raised by the game must be relayed to the Hud as "BackFlip 2"; the
			// tutorial test expects the opposite at level 0.
			game.BackFlipDetected.Invoke(2);
			Assert.Contains("BackFlip 2", m_events);
			Assert.Contains("GameBegin", m_events);
			Assert.Contains("CurrentLevel 3", m_events);
			Assert.Empty(Errors());
		}

		[Fact]
		public void FinishLineWinsOnceWithCoinsTimeAndLevelFinishedSaved()
		{
			GameController game = Play(3);
			PersistentData.CurrentLevel = 3;
			VehicleController vehicle = game.PlayerVehicleController;
			// 125 frames pass before the finish, which the test expects the Hud to show as
			// "LevelTime 0:02".
			Player.RunFrames(125);
			vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("Coin"));
			vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("FinishLine"));
			Player.Frame();

			Assert.Equal(GameController.GameStatus.FinishLineCrossed, game.gameStatus);
			Assert.Contains("LevelTime 0:02", m_events);
			Assert.Contains("HealthChange 100%", m_events);
			// In the crossing frame the status has already changed, but LevelFinished is not yet
			// expected.
			Assert.DoesNotContain("LevelFinished", m_events);
			// Destroying the vehicle after the finish line must not turn the win into a loss nor
			// send a second LevelFinished.
			vehicle.VehicleDamage.TakeGlobalDamage(100, VehicleDamage.DamageSource.Environment);
			Player.RunFrames(3);
			Assert.Single(m_events.FindAll(e => e == "LevelFinished"));
			Assert.DoesNotContain("GameOverOther", m_events);
			Assert.Equal("Win", LevelAttempt()["result"]);
			// One coin is expected to be worth 10, both in the analytics entry and in the saved
			// coins.
			Assert.Equal("10", LevelAttempt()["match_coins"]);
			Reload();
			// Winning level 3 with level 3 reached is expected to save 4 as the reached level.
			Assert.Equal(4, PersistentData.CurrentLevel);
			Assert.Equal(10, PersistentData.Coins);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AVehicleWithoutDamageStillEndsTheLevelWithItsCoinsSaved()
		{
			GameController game = Play(3, () =>
			{
				VehicleCustomization custom = SynoRoRoot.LevelSettings.settings.m_vehicleCustomization;
				custom.m_overrideVehicleSkin = custom.m_overrideVehicleDamage = false;
				// Runs while the level scene is built, turning off the skin and damage overrides
				// and removing VehicleDamage from the prefab.
				UnityEngine.Object.DestroyImmediate(custom.m_vehiclePrefab.GetComponent<VehicleDamage>());
			});
			game.PlayerVehicleController.gameObject.SendMessage("OnTriggerEnter2D", Find("Coin"));
			game.PlayerVehicleController.gameObject.SendMessage("OnTriggerEnter2D", Find("FinishLine"));
			Player.RunFrames(3);
			Assert.Contains("LevelFinished", m_events);
			Reload();
			Assert.Equal(10, PersistentData.Coins);
			Assert.Empty(Errors());
		}

		// Each loss, on its own level run: the branch's end event, its analytics result and the progress reached.
		[Theory]
		[InlineData("VehicleDestroyed", "GameOverOther")]
		[InlineData("OutOfFuel", "GameOverFuel")]
		[InlineData("FlippedOver", "GameOverOther")]
		[InlineData("EnteredInstantDeathTrigger", "GameOverOther")]
		public void EachLossEndsTheLevelWithItsEventAndProgress(string loss, string endEvent)
		{
			GameController game = Play(3);
			VehicleController vehicle = game.PlayerVehicleController;
			// At x 55 the progress is (55 − 5) / (105 − 5) = 50 %, which both the Hud event and
			// the analytics entry must show.
			vehicle.transform.position = new Vector3(55, 2, 0);
			Cause(loss, vehicle);
			// RunUntil gives false if the end event has not come within 400 frames, which fails
			// the test.
			Assert.True(Player.RunUntil(() => m_events.Contains(endEvent), 400));

			// The loss name doubles as the expected GameStatus value.
			Assert.Equal(loss, game.gameStatus.ToString());
			Assert.Contains("LevelProgress 50 %", m_events);
			Assert.Equal(loss, LevelAttempt()["result"]);
			Assert.Equal("50.00", LevelAttempt()["progress"]);
			Assert.Empty(Errors());
		}

		/// <summary>
		/// Triggers a loss as the engine or the level would: 100 damage, a collision with Ground,
		/// or entering the death trigger; any other name does nothing.
		/// </summary>
		static void Cause(string loss, VehicleController vehicle)
		{
			switch (loss)
			{
				case "VehicleDestroyed": vehicle.VehicleDamage.TakeGlobalDamage(100, VehicleDamage.DamageSource.Environment); break;
				case "FlippedOver": vehicle.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(Find("Ground"), Vector2.zero)); break;
				case "EnteredInstantDeathTrigger": vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("Death")); break;
			}
		}

		[Fact]
		public void CheatsSwitchTheLossesOffAndAnIgnoredDeathTriggerIsNotKept()
		{
			// All four losses are switched off before the level starts.
			UserSettings.m_outOfFuelEnabled = UserSettings.m_flippedOverEnabled = UserSettings.m_instantDeathTriggersEnabled = UserSettings.m_vehicleDestroyedEnabled = false;
			GameController game = Play(3);
			VehicleController vehicle = game.PlayerVehicleController;
			foreach (string loss in new[] { "VehicleDestroyed", "FlippedOver", "EnteredInstantDeathTrigger" })
			{
				Cause(loss, vehicle);
			}
			Player.RunFrames(400);
			// With out of fuel switched off, the fuel is expected to stay at its capacity of 3.
			Assert.Equal(3, vehicle.RemainingFuel);
			// Turning the death trigger back on for two frames must not end the run, so the
			// earlier entry is not remembered.
			UserSettings.m_instantDeathTriggersEnabled = true;
			Player.RunFrames(2);

			Assert.Equal(GameController.GameStatus.Playing, game.gameStatus);
			// The vehicle still ends up wrecked, though the status stays Playing and no
			// Level_Attempt is tracked.
			Assert.True(vehicle.IsWrecked);
			Assert.Null(LevelAttempt());
		}

		// The win's end event by player and level: the freemium gate's upsell, the last level, a replay; the
		// result screen that the event opens asks for a rating on its levels.
		[Theory]
		[InlineData(9, 9, false, "LevelFinished", 10, true)]
		[InlineData(10, 10, false, "DemoFinished", 11, false)]
		[InlineData(30, 30, true, "GameCompleted", 30, true)]
		[InlineData(3, 5, false, "LevelFinished", 5, false)]
		public void WinEventsFollowTheFreemiumGateAndTheRatePrompt(int level, int reached, bool premium, string endEvent, int saved, bool rate)
		{
			GameController game = Play(level);
			PersistentData.CurrentLevel = reached;
			PersistentData.IsPremium = premium;
			game.PlayerVehicleController.gameObject.SendMessage("OnTriggerEnter2D", Find("FinishLine"));
			Player.RunFrames(10);

			Assert.Contains(endEvent, m_events);
			Reload();
			Assert.Equal(saved, PersistentData.CurrentLevel);
			// The game counts as completed only after level 30.
			Assert.Equal(level == 30, PersistentData.CurrentGameCompleted);
			// The rating holds only when the last dialog opened has the localized rate title.
			Assert.Equal(rate, Player.Dialogs.Count > 0 && Player.Dialogs[Player.Dialogs.Count - 1].Title == Localization.GetString("_RATE_TITLE"));
		}

		[Fact]
		public void HudGetsFuelTurboHealthCoinsAndTheirCriticalFlags()
		{
			GameController game = Play(3);
			// With a critical turbo value of 1, the test expects TurboCritical to be enabled once.
			SynoRoRoot.AppSettings.m_criticalTurboValue = 1;
			VehicleController vehicle = game.PlayerVehicleController;
			vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("Coin"));
			// Waits up to 200 frames for the fuel to fall to its critical level, at which point
			// "FuelChange 0.3" is expected.
			Player.RunUntil(() => m_events.Contains("FuelCritical enable"), 200);
			Assert.Contains("FuelChange 0.3", m_events);
			Player.RunFrames(10);
			// The fuel pickup must lift the critical flag exactly once.
			vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("Fuel"));
			Player.Frame();
			// With 50 health, 12.1 damage leaves 37.9, or 75.8 %, expected as "HealthChange 76%".
			vehicle.VehicleDamage.TakeGlobalDamage(12.1f, VehicleDamage.DamageSource.Environment);
			vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find("FinishLine"));
			Player.RunFrames(2);

			Assert.Single(m_events.FindAll(e => e == "FuelCritical enable"));
			Assert.Single(m_events.FindAll(e => e == "FuelCritical disable"));
			Assert.Single(m_events.FindAll(e => e == "TurboCritical enable"));
			Assert.Contains("TurboChange 1", m_events);
			Assert.Contains("GameCoinsChange 10", m_events);
			Assert.Contains("HealthChange 76%", m_events);
			Assert.Empty(Errors());
		}

		[Fact]
		public void PauseButtonsFreezeTimeAndSwitchTheMixerUntilTheLevelIsLeft()
		{
			GameController game = Play(3);
			AudioMixer mixer = SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer;
			float fuel = game.PlayerVehicleController.RemainingFuel;
			Player.Click(GameObject.Find("Pause"));
			// Sixty paused frames: time scale 0, paused mixer snapshot, input off and no fuel
			// used.
			Player.RunFrames(60);

			Assert.Equal(0, Time.timeScale);
			Assert.Same(SynoRoRoot.AppSettings.m_audioPausedSnapshot, mixer.currentSnapshot);
			Assert.False(game.PlayerVehicleController.VehicleInput.InputEnabled);
			Assert.Equal(fuel, game.PlayerVehicleController.RemainingFuel);
			Player.Click(GameObject.Find("Resume"));
			Assert.Equal(1, Time.timeScale);
			Assert.Same(SynoRoRoot.AppSettings.m_audioGameplaySnapshot, mixer.currentSnapshot);
			// Pausing again and then leaving for MainMenu must restore time scale 1 and the
			// gameplay snapshot without a resume.
			Player.Click(GameObject.Find("Pause"));
			SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
			Player.Frame();
			Assert.Equal(1, Time.timeScale);
			Assert.Same(SynoRoRoot.AppSettings.m_audioGameplaySnapshot, mixer.currentSnapshot);
			Assert.Empty(Errors());
		}

		/// <summary>
		/// Builds a prefab with an Animator, a box collider, a T set up by set, and a child
		/// SpriteRenderer.
		/// </summary>
		static GameObject Prefab<T>(string name, Action<T> set) where T : Component
		{
			return Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject(name, typeof(Animator), typeof(BoxCollider2D));
				set(go.AddComponent<T>());
				Child(go, "Sprite", typeof(SpriteRenderer));
				return go;
			});
		}

		// A trigger spawns an enemy and the level boss (who ends the level) and sets the drops; killed enemies drop them.
		[Fact]
		public void ActionTriggerSpawnsEnemiesAndTheBossWhoseDeathWinsTheLevel()
		{
			GameController game = Play(3, () =>
			{
				// The one droppable item is a fuel prefab; ItemsFactory under GameController gets
				// a single sprite.
				Set(SynoRoRoot.AppSettings, "m_items", new[] { Prefab<FuelController>("Drop", f => { }) });
				SynoRoRoot.LevelSettings.settings.m_bossPrefab = Prefab<BossController>("Boss", b => b.m_healthDefinitionName = "Boss");
				Set(Child(GameObject.Find("GameController"), "Items", typeof(ItemsFactory)).GetComponent<ItemsFactory>(), "m_SpriteItems", new[] { NewSprite() });
				// The trigger at x 50 spawns one enemy and the level's boss; drop settings {1, 0}
				// and built-in weapon -1 are passed as given.
				ActionTriggerController trigger = Trigger<ActionTriggerController>("Trigger", new Vector3(50, 0, 0));
				trigger.m_prefabsToInstantiate = new[] { new ActionTriggerController.EnemiesSpawnSettings { prefab = Prefab<EnemyController>("Enemy", e => e.m_healthDefinitionName = "Enemy") } };
				trigger.m_spawnLevelBoss = true;
				trigger.m_builtInWeapon = -1;
				trigger.m_itemsSettings = ScriptableObject.CreateInstance<DroppableItemsSettings>();
				trigger.m_itemsSettings.itemsSettings = new[] { 1, 0 };
				// A second trigger at x 60 sends enemies away.
				Trigger<ActionTriggerController>("Expel", new Vector3(60, 0, 0)).m_expelEnemies = true;
				SynoRoRoot.LevelSettings.settings.m_jokePrefab = SynoRoRoot.LevelSettings.settings.m_screenPrefab = Player.BuildPrefab(() => new GameObject("Joke"));
				EventsTrigger events = new GameObject("Events").AddComponent<EventsTrigger>();
				// EventsTrigger is set to spawn both the joke and the screen prefab, so two
				// children are expected under it.
				events.m_spawnJoke = events.m_spawnScreen = true;
			});
			Collider2D vehicle = game.PlayerVehicleController.GetComponent<Collider2D>();
			GameObject.Find("Trigger").SendMessage("OnTriggerEnter2D", vehicle);
			Player.Frame();

			EnemyController enemy = Assert.Single(game.Enemies);
			BossController boss = game.BossController;
			// A freshly spawned enemy is expected on path 0.
			Assert.Equal(0, enemy.Path);
			Assert.Contains("BossAppear", m_events);
			// 500 damage to the boss is expected to show as "BossLifeChange 0.5".
			boss.OnHitableTookHit(null, 500);
			Assert.Contains("BossLifeChange 0.5", m_events);
			GameObject.Find("Expel").SendMessage("OnTriggerEnter2D", vehicle);
			// After the expel trigger the enemy is on ExitPath, and the boss's animator gets the
			// Expel flag.
			Assert.Equal(EnemyController.ExitPath, enemy.Path);
			Assert.True(boss.Animator.GetBool("Expel"));
			enemy.OnHitableTookHit(null, 100);
			enemy.Die();
			Player.Frame();
			Assert.Empty(game.Enemies);
			// The killed enemy leaves the list, and its fuel drop is expected under the camera.
			Assert.NotNull(game.Camera.GetComponentInChildren<FuelController>());
			boss.OnHitableTookHit(null, 500);
			boss.Die();
			Player.RunFrames(3);
			Assert.Contains("BossDie", m_events);
			// The boss's death, not the finish line, ends this level as BossKilled and sends
			// LevelFinished.
			Assert.Equal(GameController.GameStatus.BossKilled, game.gameStatus);
			Assert.Contains("LevelFinished", m_events);
			// The first score reported to Google Play Games is expected to be 1.
			Assert.Equal(1, GooglePlayGames.PlayGamesPlatform.Instance.ReportedScores[0].Value);
			Assert.Equal(2, GameObject.Find("Events").transform.childCount);
			Assert.Empty(Errors());
		}
	
		[Fact]
		public void TutorialShowsBillboardsInItsTriggersAndEndsAfterTheEncounterClipAtLevelOne()
		{
			// Level 0 is the tutorial; the Jump billboard, the TutorialFinished billboard with its
			// End button calling EndTutorial, and the impostor the camera moves to are built here.
			GameController game = Play(0, () =>
			{
				TutorialController tutorial = new GameObject("Tutorial").AddComponent<TutorialController>();
				tutorial.m_billboardContainer = new GameObject("Billboards");
				Child(tutorial.m_billboardContainer, "Jump");
				Child(Child(tutorial.m_billboardContainer, "TutorialFinished"), "End", typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(tutorial, "EndTutorial");
				tutorial.m_influencerImpostor = Child(tutorial.gameObject, "Impostor");
				tutorial.m_influencerImpostor.transform.position = new Vector3(30, 5, -10);
				tutorial.m_encounterPlayClipTag = "Encounter";
				// The trigger sits at the origin and names the Jump billboard it shows.
				Trigger<TutorialTrigger>("JumpZone", Vector3.zero).m_billboardName = "Jump";
			});
			VehicleController vehicle = game.PlayerVehicleController;
			Transform billboards = GameObject.Find("Billboards").transform;
			Assert.Contains("TutorialBegin", m_events);
			game.BackFlipDetected.Invoke(2);
			// In the tutorial neither back flips nor GameBegin reach the Hud, and the influencer
			// passenger is expected inactive.
			Assert.DoesNotContain("BackFlip 2", m_events);
			Assert.DoesNotContain("GameBegin", m_events);
			Assert.Contains("CurrentLevel 0", m_events);
			Assert.False(vehicle.Seats[SeatRole.Influencer].Passenger.gameObject.activeSelf);
			GameObject.Find("JumpZone").SendMessage("OnTriggerEnter2D", vehicle.GetComponent<Collider2D>());
			Assert.True(billboards.Find("Jump").gameObject.activeSelf);
			GameObject.Find("JumpZone").SendMessage("OnTriggerExit2D", vehicle.GetComponent<Collider2D>());
			Assert.False(billboards.Find("Jump").gameObject.activeSelf);

			// Bullet damage wrecks the vehicle, but in the tutorial it is expected to lead to the
			// end button within 900 frames instead of a loss.
			vehicle.VehicleDamage.TakeGlobalDamage(100, VehicleDamage.DamageSource.Bullet);
			GameObject end = billboards.GetComponentInChildren<Button>(true).gameObject;
			Assert.True(Player.RunUntil(() => end.activeInHierarchy, 900));
			Assert.True(vehicle.IsWrecked);
			Assert.Equal(GameController.GameStatus.Playing, game.gameStatus);
			// The camera is expected on the impostor's x and y, and one movie is expected to have
			// played.
			Assert.Equal(new Vector2(30, 5), (Vector2)game.Camera.transform.position);
			Assert.Single(Player.MoviesPlayed);
			Assert.Empty(Errors());
			Player.Click(end);
			Player.Frame();
			// Pressing End ends the tutorial and saves level 1, without GameOver or LevelFinished
			// events.
			Assert.Equal(GameController.GameStatus.TutorialEnded, game.gameStatus);
			Reload();
			Assert.Equal(1, PersistentData.CurrentLevel);
			Assert.DoesNotContain(m_events, e => e.StartsWith("GameOver") || e == "LevelFinished");
		}
	
		[Fact]
		public void PickupsAreTakenOnceAndOnlyThePlayerCollectsThemOrFinishes()
		{
			GameController game = Play(3);
			// A second vehicle built from the same prefab stands in for one that is not the
			// player.
			VehicleController vehicle = game.PlayerVehicleController, other = UnityEngine.Object.Instantiate(SynoRoRoot.LevelSettings.settings.m_vehicleCustomization.m_vehiclePrefab);
			// Fuel starts at -1 so the check below shows FuelCollected fired; TurboCollected adds
			// one to the same variable.
			float fuel = -1;
			game.FuelCollected.AddListener(f => fuel = f);
			game.TurboCollected.AddListener(() => fuel++);
			other.gameObject.SendMessage("OnTriggerEnter2D", Find("Coin"));
			other.gameObject.SendMessage("OnTriggerEnter2D", Find("FinishLine"));
			Player.RunFrames(60);
			// The other vehicle takes the coin away (the coin is disabled) without adding to the
			// count, and its finish line entry is ignored.
			Assert.False(Find("Coin").enabled);
			Assert.True(Find("FinishLine").enabled);
			foreach (string item in new[] { "Fuel", "Turbo", "FinishLine" })
			{
				vehicle.gameObject.SendMessage("OnTriggerEnter2D", Find(item));
			}
			Player.Frame();

			Assert.Equal(0, game.NumCoinsCollected);
			// After the fuel pickup the player's fuel is expected back at about its capacity of 3.
			Assert.Equal(3, vehicle.RemainingFuel, 1);
			Assert.Equal(3, fuel, 1);
			Assert.True(GameObject.Find("Turbo").GetComponent<Animator>().GetBool("Collect"));
			// Fuel and finish line are disabled once taken, so each is taken only once.
			Assert.False(Find("Fuel").enabled || Find("FinishLine").enabled);
			Assert.Equal(GameController.GameStatus.FinishLineCrossed, game.gameStatus);
			Assert.Empty(Errors());
		}

		[Fact]
		public void CameraLocksTheVehicleInItsFrameZoomsBySpeedAndTakesTheTriggersSettingsAndForcedY()
		{
			GameController game = Play(3, () =>
			{
				ActionTriggerController zone = Trigger<ActionTriggerController>("CameraZone", new Vector3(10, 10, 0));
				zone.m_forcedCameraY = ActionTriggerController.ForcedCamera.Yes;
				zone.m_forcedCameraYPosition = 2;
				zone.m_cameraSettings = ScriptableObject.CreateInstance<CameraSettings>();
				zone.m_cameraSettings.zoomNotches = new[] { new CameraSettings.ZoomNotch { zoom = 1 } };
				zone.m_cameraSettings.targetLockViewportPosition = new Vector2(0.5f, 0.5f);
				new GameObject("Overlay", typeof(CameraAnimatorConverter)).transform.position = new Vector3(0, 0, 5);
			});
			FollowCamera camera = game.Camera;
			VehicleController vehicle = game.PlayerVehicleController;
			Transform overlay = GameObject.Find("Overlay").transform;
			// A zoom hardness of 60 lets the zoom settle within two frames, as the check on
			// camera.Zoom expects.
			camera.Settings.zoomHardness = 60;
			vehicle.VehiclePhysics.RigidBody.velocity = new Vector2(10, 0);
			Player.RunFrames(2);

			Vector2 Locked()
			{
				// Viewport position of the vehicle's back edge, its position minus half its width,
				// rounded to three decimals to absorb float noise.
				Vector3 locked = camera.Camera.WorldToViewportPoint(vehicle.transform.position - new Vector3(vehicle.LocalBounds.extents.x, 0, 0));
				return new Vector2((float)Math.Round(locked.x, 3), (float)Math.Round(locked.y, 3));
			}
			// With the level's settings that edge is expected at viewport (0.2, 0.5), and at speed
			// 10 the zoom at 1.5, between the notches for 0 and 20.
			Assert.Equal(new Vector2(0.2f, 0.5f), Locked());
			Assert.Equal(1.5f, camera.Zoom, 3);
			Assert.True(camera.IsInSafeframe(vehicle.transform.position));
			Assert.Same(camera.m_aspectRatioCorrector, overlay.parent);
			// The overlay is expected to be reparented under the aspect corrector, scaled by the
			// frustum width at its z of 5 over screenWidthRef.
			Assert.Equal(camera.GetFrustumWidthForObject(overlay.position.z) / FollowCamera.screenWidthRef, overlay.localScale.x, 3);
			GameObject.Find("CameraZone").SendMessage("OnTriggerEnter2D", vehicle.GetComponent<Collider2D>());
			Player.RunFrames(130);
			// After entering the zone at y 10 with forced y 2, the camera is expected at y 12, and
			// the zone's lock at viewport x 0.5.
			Assert.Equal(12, camera.transform.position.y, 3);
			Assert.Equal(0.5f, Locked().x);
			Assert.Empty(Errors());
		}

		// The map's buttons by progress, behind the freemium gate for a free player; a press on the current level starts it.
		[Theory]
		[InlineData(false, "Locked Locked Locked", 11)]
		[InlineData(true, "Unlocked CurrentLevel Locked", 12)]
		public void MapButtonsShowProgressBehindTheFreemiumGateAndThePressedLevelStarts(bool premium, string states, int started)
		{
			Begin();
			PersistentData.CurrentLevel = 12;
			PersistentData.IsPremium = premium;
			// Begin alone is used, with no level loaded, and 11 as the previous level.
			SynoRoRoot.LastLevelPlayed = 11;
			List<LevelButton> buttons = new List<LevelButton>();
			Player.RegisterScene("F0001_ProgressMap", () =>
			{
				ProgressMap map = new GameObject("Map").AddComponent<ProgressMap>();
				map.content = Child(map.gameObject, "Content", typeof(RectTransform));
				map.content.GetComponent<RectTransform>().sizeDelta = new Vector2(5000, 100);
				map.content.transform.localPosition = new Vector3(2500, 0, 0);
				for (int level = 11; level <= 13; level++)
				{
					LevelButton button = Child(map.content, "Level" + level).AddComponent<LevelButton>();
					button.buttonLevel = level;
					button.gameObject.tag = "Button_ProgressMap";
					// Buttons for 11 to 13 sit at x 1100, 1200 and 1300 in the content.
					button.transform.localPosition = new Vector3(level * 100, 0, 0);
					foreach (string state in new[] { "Locked", "Unlocked", "CurrentLevel" })
					{
						button.GetComponent<ButtonStates>().States.Add(new ButtonStates.StateElement { name = state });
					}
					// Only the macro named CurrentLevel calls StartLevel, so a press starts a
					// level only when that button is in its CurrentLevel state.
					HYUIMacro.Macro start = new HYUIMacro.Macro { name = "CurrentLevel" };
					start.actions.AddPersistentListener(button, "StartLevel");
					button.GetComponent<HYUIMacro>().Macros.Add(start);
					buttons.Add(button);
				}
			});
			SceneManager.LoadSceneAsync("F0001_ProgressMap", LoadSceneMode.Additive);
			Player.Frame();

			Assert.Equal(states, string.Join(" ", buttons.ConvertAll(b => b.GetComponent<ButtonStates>().State)));
			// In both rows the content is expected at -1200, the negative of level 12's button x
			// of 1200.
			Assert.Equal(-1200, GameObject.Find("Content").transform.localPosition.x, 3);
			Player.Click(buttons[1].gameObject);
			Assert.Equal(started, SynoRoRoot.LastLevelPlayed);
			Assert.Empty(Errors());
		}
	}
}
