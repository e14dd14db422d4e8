// The PlayClips part: the media SDK bridge against the SDK stand-in's local content folder, clips played by tag,
// the media players, and the condition triggers on a level's objects.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using FENVEVEX;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class PlayClipsTests : GameTest
	{
		/// <summary>
		/// Every binding, public or not, instance or static, for reaching fields and methods that
		/// are not public.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// The game channel is the game id in lower case followed by "_android", as "l0002_android"
		/// is for L0002 below. The shared channel holds the content common to all games.
		/// </summary>
		const string GameChannel = "f0001_android", SharedChannel = "channel_brinetro_android";
		/// <summary>
		/// A content folder unique to each test instance; Dispose deletes it.
		/// </summary>
		readonly string m_content = Path.Combine(Path.GetTempPath(), "pcc" + System.Guid.NewGuid().ToString("N"));

		public override void Dispose()
		{
			if (Directory.Exists(m_content))
			{
				// Recursive, because the folder holds channel and media subfolders.
				Directory.Delete(m_content, true);
			}
		}

		// A media on the content server: one file in its folder, listed with its groups and tags.
		void Media(string channel, string id, string groups, string tags = "")
		{
			// One folder per media, named after its id.
			Directory.CreateDirectory(Path.Combine(m_content, channel, id));
			// The file's content is its id, so each downloaded file can be told apart.
			File.WriteAllText(Path.Combine(m_content, channel, id, id + ".bin"), id);
			// Media(GameChannel, "clip1", "session1", "Intro") appends the line
			// "clip1|session1|Intro" to the channel's media.txt.
			File.AppendAllText(Path.Combine(m_content, channel, "media.txt"), id + "|" + groups + "|" + tags + "\n");
		}

		static string Local(string channel, string id)
		{
			// Where a downloaded media ends up on the device: playclips/channel/id/id.bin under
			// the persistent data path.
			return Path.Combine(Application.persistentDataPath, "playclips", channel, id, id + ".bin");
		}

		// The game launched and game F0001 chosen, as the discovery screen does behind the licence check.
		static void Start(string id = "F0001")
		{
			Boot();
			// Called through reflection with Any, because SetupGame is reached here by a lookup
			// that includes non-public methods.
			typeof(SynoRoRoot).GetMethod("SetupGame", Any).Invoke(null, new object[] { id });
		}

		/// <summary>
		/// Returns true only if the routine finishes within the given number of frames; the default
		/// is 600.
		/// </summary>
		static bool Run(IEnumerator routine, int frames = 600)
		{
			bool done = false;
			HYRoot.StartCo(Wrap(routine, () => done = true));
			return Player.RunUntil(() => done, frames);
		}

		static IEnumerator Wrap(IEnumerator routine, System.Action end)
		{
			// Yielding the nested coroutine waits until it has ended, so end runs only after
			// routine has fully finished.
			yield return HYRoot.StartCo(routine);
			end();
		}

		static void Set(object target, string field, object value)
		{
			// Writes a field by name even when it is private, in the same way the scene would have
			// serialized it.
			target.GetType().GetField(field, Any).SetValue(target, value);
		}

		static GameObject Child(GameObject parent, string name, params System.Type[] types)
		{
			GameObject go = new GameObject(name, types);
			// With worldPositionStays false, the child keeps local coordinates relative to its
			// parent.
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		// A level as its scene holds it: the game controller with its start point, which spawns the level settings' vehicle
		// (a body part, a driver seat and an influencer seat whose passenger aims with a shooter) and the gameplay camera.
		static GameController Level()
		{
			Start();
			// Clears the singleton so the GameController created below registers itself as the
			// only instance.
			SetStatic(typeof(GameController), "m_uniqueInstance", null);
			GameObject car = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Car", typeof(Rigidbody2D), typeof(VehiclePhysics), typeof(VehicleInput), typeof(VehicleController), typeof(VehicleDamage), typeof(VehicleAudio));
				VehiclePhysics physics = go.GetComponent<VehiclePhysics>();
				// No wheels, so the vehicle needs no wheel objects. A top speed of 10 is used by
				// the speed conditions below.
				physics.m_frontWheelSetups = physics.m_rearWheelSetups = new VehiclePhysics.WheelSetup[0];
				physics.m_maxSpeed = 10f;
				// A fuel capacity of 4, so the fuel tests wait for it to drop below 2, half a
				// tank.
				go.GetComponent<VehicleController>().m_fuelCapacity = 4f;
				VehicleDamage damage = go.GetComponent<VehicleDamage>();
				damage.m_vehicle = go.GetComponent<VehicleController>();
				// The body part's life of 100 decides the vehicle's life, so hits in the damage
				// test read as plain percentages.
				damage.m_lifeDeterminedByPart = Child(go, "Body", typeof(DamageablePart)).GetComponent<DamageablePart>();
				damage.m_lifeDeterminedByPart.m_life = 100f;
				damage.m_lifeDeterminedByPart.m_detachWhenDestroyed = false;
				Seat driver = Child(go, "DriverSeat", typeof(Seat)).GetComponent<Seat>();
				Seat influencer = Child(go, "InfluencerSeat", typeof(Seat)).GetComponent<Seat>();
				// The seat role is set by reflection because the field is private.
				Set(influencer, "m_seatRole", SeatRole.Influencer);
				GameObject passenger = Child(influencer.gameObject, "Influencer", typeof(Rigidbody2D), typeof(PassengerController));
				PassengerController pc = passenger.GetComponent<PassengerController>();
				pc.m_visualsRoot = Child(passenger, "Visuals", typeof(Animator));
				pc.m_aimingGameObject = Child(passenger, "Aim", typeof(Animator), typeof(ShooterController));
				// The aiming joint sits on the aim object that also carries the ShooterController.
				pc.m_aimingJoint = pc.m_aimingGameObject.AddComponent<RotatingWeightAnimation>();
				Set(influencer, "m_passenger", pc);
				Set(go.GetComponent<VehicleController>(), "m_seats", new[] { driver, influencer });
				return go;
			});
			VehicleCustomization custom = ScriptableObject.CreateInstance<VehicleCustomization>();
			custom.m_vehiclePrefab = car.GetComponent<VehicleController>();
			// The vehicle prefab goes in through the level settings' customization, which is where
			// the controller looks for the vehicle to spawn.
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = custom;
			SynoRoRoot.AppSettings.m_gameplayCameraPrefab = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("GameplayCamera", typeof(Camera), typeof(FollowCamera));
				go.transform.position = new Vector3(0f, 0f, -10f);
				go.GetComponent<FollowCamera>().m_aspectRatioCorrector = Child(go, "Corrector").transform;
				Set(go.GetComponent<FollowCamera>(), "m_settings", ScriptableObject.CreateInstance<CameraSettings>());
				return go;
			}).GetComponent<FollowCamera>();
			// Out of fuel for one second ends the game; flipped over for five seconds does the
			// same.
			SynoRoRoot.AppSettings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 1f, flippedOverMaxDuration = 5f };
			GameController controller = new GameObject("GameController").AddComponent<GameController>();
			// Zero gravity keeps the spawned vehicle from falling while the frames run.
			controller.m_gravity = Vector2.zero;
			controller.m_startingPoint = new GameObject("Start").transform;
			// One frame lets the controller spawn the vehicle and the camera before the test uses
			// them.
			Player.Frame();
			return controller;
		}

		[Fact]
		public void DownloadsTheBundlesAndFirstSessionFromTheContentServer()
		{
			Media(SharedChannel, "commondb_android", "bundle_android");
			Media(GameChannel, "gamedb_android", "bundle_android");
			Media(GameChannel, "clip1", "session1", "Intro");
			Player.SetPlayClipsContentFolder(m_content);
			Start();
			// As SynoRoRoot.StartGame activates the game and its loading (DoLoadGame) begins, before it reads the bundles.
			PersistentData.GameActivation("F0001");
			// The session event is sent before any bundle is read, so the event order below is
			// install, activation, session.
			PlayClipsManager.SendSession();
			Assert.True(Run(PlayClipsManager.DownLoadAll()));
			// All three bundle flags are set by one DownLoadAll.
			Assert.True(PersistentData.IsSharedBundleDownloaded && PersistentData.IsGameBundleDownloaded && PersistentData.IsMediaBundleDownloaded);
			Assert.Equal(Local(GameChannel, "gamedb_android"), PlayClipsManager.GetFullBDPath());
			Assert.Equal(Local(SharedChannel, "commondb_android"), PlayClipsManager.GetSharedBDPath());
			Assert.Equal("file://" + Local(GameChannel, "clip1"), PlayClipsManager.PlayClipsWrapper.GetPlayClipPathByTag("Intro"));
			Assert.Equal(new[] { "INSTALL|uandco|1", "ACTIVATION|uandco|1|" + GameChannel + "||", "SESSION|uandco|1|" + GameChannel }, Player.PlayClipsEvents);
			Assert.Empty(Errors());
		}

		[Fact]
		public void EventsCarryTheVersionOnACommaDecimalDevice()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// es-ES writes decimals with a comma, yet the version in the events must still read
			// "1".
			CultureInfo.CurrentCulture = new CultureInfo("es-ES");
			try
			{
				Start();
				PersistentData.GameActivation("F0001");
				PlayClipsManager.SendSession();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(new[] { "INSTALL|uandco|1", "ACTIVATION|uandco|1|" + GameChannel + "||", "SESSION|uandco|1|" + GameChannel }, Player.PlayClipsEvents);
		}

		[Fact]
		public void TheLoadingWaitsForAConnectionAndRetriesTheBundlesUntilTheServerHasThem()
		{
			Start();
			// With no connection, the loading shows the network check dialog instead of
			// downloading.
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			bool done = false;
			HYRoot.StartCo(Wrap(PlayClipsManager.DownLoadAll(), () => done = true));
			Player.RunFrames(300);
			Player.PressDialogButton(0); // the refused licence's, shown first
			Assert.True(Player.RunUntil(() => Player.Dialogs.Any(dialog => dialog.Message == Localization.GetString("_NETWORK_CHECK_BODY")), 60));

			Player.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
			// The network dialog is the last one shown; pressing it once the connection is back
			// lets the loading go on.
			Player.PressDialogButton(Player.Dialogs.Count - 1);
			Player.RunFrames(600);
			// The server lists nothing yet, so the loading keeps retrying and does not finish even
			// in 600 frames.
			Assert.False(done || PersistentData.IsSharedBundleDownloaded);

			Media(SharedChannel, "commondb_android", "bundle_android");
			Media(GameChannel, "gamedb_android", "bundle_android");
			Media(GameChannel, "clip1", "session1");
			Player.SetPlayClipsContentFolder(m_content);
			// Once the media exist, a retry picks them up and the loading ends within 60 frames.
			Assert.True(Player.RunUntil(() => done, 60));
			Assert.True(File.Exists(Local(GameChannel, "clip1")));
		}

		[Fact]
		public void AMediaDownloadEndsWithItsErrorsUnlessItRetries()
		{
			Start();
			Media(GameChannel, "clip1", "");
			Player.SetPlayClipsContentFolder(m_content);

			// clip2 is not on the server, so this download finishes with clip1 fetched and clip2's
			// error, instead of waiting for it.
			Assert.True(Run(PlayClipsManager.DownloadMedias(new[] { "clip1", "clip2" }, "F0001")));
			Assert.True(File.Exists(Local(GameChannel, "clip1")));
			bool done = false;
			// With the retry flag set, the same missing clip keeps the download running until it
			// appears on the server.
			HYRoot.StartCo(Wrap(PlayClipsManager.DownloadMedias(new[] { "clip2" }, "F0001", true), () => done = true));
			Player.RunFrames(60);
			Assert.False(done);
			Media(GameChannel, "clip2", "");
			Assert.True(Player.RunUntil(() => done, 10));
			Assert.True(File.Exists(Local(GameChannel, "clip2")));
		}

		[Fact]
		public void ALiteGameAlsoTakesTheLiteBundleAndItsLiteAssetsFromTheSharedChannel()
		{
			Start("L0002");
			Media(SharedChannel, "commondb_android", "bundle_android");
			// A lite game also takes the shared channel's media in the group bundle_lite_android,
			// both the lite bundle and the lite assets.
			Media(SharedChannel, "litedb_android", "bundle_lite_android");
			Media(SharedChannel, "ui_android", "bundle_lite_android");
			Media("l0002_android", "gamedb_android", "bundle_android");
			Media("l0002_android", "clip1", "session1");
			Player.SetPlayClipsContentFolder(m_content);

			Assert.True(Run(PlayClipsManager.DownLoadAll()));
			Assert.Equal(Local(SharedChannel, "litedb_android"), PlayClipsManager.GetLiteBDPath());
			Assert.Equal(Local(SharedChannel, "ui_android"), PlayClipsManager.GetAssetPathLite("ui"));
			Assert.Equal(Local("l0002_android", "gamedb_android"), PlayClipsManager.GetFullBDPath());
		}

		[Fact]
		public void CleaningRemovesWhatTheServerNoLongerListsAfterLoadingAndAllOfAGamesMediaOnRequest()
		{
			Start();
			Media(SharedChannel, "commondb_android", "bundle_android");
			Media(GameChannel, "gamedb_android", "bundle_android");
			Media(GameChannel, "theme.02_android", "bundle_android");
			Media(GameChannel, "clip1", "session1");
			Media(GameChannel, "clip2", "session1");
			Player.SetPlayClipsContentFolder(m_content);
			Assert.True(Run(PlayClipsManager.DownLoadAll()));
			// A theme bundle in the game channel is found by the active level.
			Assert.Equal(Local(GameChannel, "theme.02_android"), PlayClipsManager.GetThemePathByActiveLevel(7));

			string list = Path.Combine(m_content, GameChannel, "media.txt");
			// Removes clip1 from the server's list, so the next load deletes the local copy and
			// keeps clip2.
			File.WriteAllLines(list, File.ReadAllLines(list).Where(line => !line.StartsWith("clip1")));
			Assert.True(Run(PlayClipsManager.DownLoadAll()));
			Assert.False(File.Exists(Local(GameChannel, "clip1")));
			Assert.True(File.Exists(Local(GameChannel, "clip2")));

			// Clearing a game deletes only its own channel's media: its bundle path is empty
			// afterward and the shared bundle is kept.
			PlayClipsManager.ClearGameMedias("F0001");
			Assert.Equal("", PlayClipsManager.GetFullBDPath());
			Assert.False(File.Exists(Local(GameChannel, "theme.02_android")));
			Assert.Equal(Local(SharedChannel, "commondb_android"), PlayClipsManager.GetSharedBDPath());
		}

		// The game's clips, tagged as named, downloaded with the first session of game F0001.
		void Clips(params string[] tags)
		{
			foreach (string tag in tags)
			{
				// A tag "GoodLuck" becomes media "clipGoodLuck" with the tag "GoodLuck".
				Media(GameChannel, "clip" + tag, "session1", tag);
			}
			Player.SetPlayClipsContentFolder(m_content);
			// Downloads just the session1 group, not the bundles, which is enough to play clips by
			// tag.
			Assert.True(Run(PlayClipsManager.PlayClipsWrapper.DownloadGroup("session1")));
		}

		static string Clip(string tag)
		{
			return "file://" + Local(GameChannel, "clip" + tag);
		}

		[Fact]
		public void AnAnimationEventPlaysTheClipOfItsTagFullScreen()
		{
			Start();
			Clips("GoodLuck");
			GameObject actor = new GameObject("Actor", typeof(ActorAnimationEvents));

			// The message that an animation event sends to ActorAnimationEvents, with the clip tag
			// as its argument.
			actor.SendMessage("PlayClip", "GoodLuck");
			Player.Frame();

			Assert.Equal(new[] { Clip("GoodLuck") }, Player.MoviesPlayed);
			// The clip counts as playing for only one frame here, so one more frame ends it.
			Assert.True(PlayClipsManager.Instance.IsPlaying());
			Player.Frame();
			Assert.False(PlayClipsManager.Instance.IsPlaying());
			Assert.Empty(Errors());
		}

		[Fact]
		public void TheHighestPriorityWinsWhileReadyAndAForcedTagOnlyWaitsForThePlayer()
		{
			Start();
			Clips("Low", "High", "Late", "Forced", "Next");

			// Three requests within one frame: the highest priority, 5, wins over 1 and 2, so only
			// "High" plays.
			PlayClipsManager.PlayClip("Low", 1f);
			PlayClipsManager.PlayClip("High", 5f);
			PlayClipsManager.PlayClip("Low", 2f);
			Player.RunFrames(2);
			PlayClipsManager.PlayClip("Late", 9f);
			// A forced request plays as soon as the player is free, whatever its priority, while
			// "Late" at 9 is never played.
			PlayClipsManager.PlayClip("Forced", 0f, true);
			Player.RunFrames(2);
			Assert.Equal(new[] { Clip("High"), Clip("Forced") }, Player.MoviesPlayed);

			Player.RunFrames(29 * 60);
			// "Late" is requested again before the wait after the last clip is over, and is not
			// played later either.
			PlayClipsManager.PlayClip("Late", 9f);
			Player.RunFrames(60);
			// After 30 seconds' worth of frames since "Forced", an unforced request with the
			// lowest priority plays.
			PlayClipsManager.PlayClip("Next", 0f);
			Player.Frame();
			Assert.Equal(new[] { Clip("High"), Clip("Forced"), Clip("Next") }, Player.MoviesPlayed);

			Player.RunFrames(31 * 60);
			PersistentData.PlayClipsEnabled = false;
			PlayClipsManager.PlayClip("Next", 0f);
			PlayClipsManager.PlayClip("Forced", 0f, true);
			Player.RunFrames(2);
			PersistentData.PlayClipsEnabled = true;
			Player.RunFrames(2);
			// While clips are switched off, neither request plays, forced or not, and turning
			// clips back on does not play them later: still three.
			Assert.Equal(3, Player.MoviesPlayed.Count);
		}

		[Fact]
		public void VideoCopyTextureShowsTheVideoTextureWhileTheClipPlays()
		{
			MediaPlayerCtrl player = new GameObject("Video", typeof(MediaPlayerCtrl)).GetComponent<MediaPlayerCtrl>();
			VideoCopyTexture copy = new GameObject("Screen", typeof(MeshRenderer), typeof(VideoCopyTexture)).GetComponent<VideoCopyTexture>();
			Material screen = copy.GetComponent<MeshRenderer>().material;
			copy.m_srcVideo = player;
			Player.Frame();
			// Nothing is copied before a video is loaded.
			Assert.Null(screen.mainTexture);

			player.Load("file:///clip.mp4");
			Player.Frame();
			// While the clip plays, the screen's texture is the player's video texture.
			Assert.Same(player.GetVideoTexture(), screen.mainTexture);
			screen.mainTexture = null;
			Player.Frame();
			// One frame later the clip is over here, so a cleared texture stays cleared.
			Assert.Null(screen.mainTexture);
		}

		// A trigger placed in the level as its scene holds it, with one child object a condition.
		static PlayClipsTrigger Trigger(string tags, System.Action<PlayClipsTrigger> edit, params System.Type[] conditions)
		{
			// Built as a prefab and then instantiated, so the trigger and its conditions start up
			// as objects placed in the scene would.
			GameObject prefab = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("PlayClipsTrigger", typeof(PlayClipsTrigger));
				go.GetComponent<PlayClipsTrigger>().clipTags = tags;
				edit?.Invoke(go.GetComponent<PlayClipsTrigger>());
				foreach (System.Type condition in conditions)
				{
					// Each condition is a child named after its type.
					Child(go, condition.Name, condition);
				}
				return go;
			});
			return Object.Instantiate(prefab).GetComponent<PlayClipsTrigger>();
		}

		[Fact]
		public void ATurboPickupPlaysTheClipOfATriggerWaitingForIt()
		{
			GameController level = Level();
			// Level 3 with the world tag appended makes the trigger's "Turbo_Boost" play the clip
			// tagged "TurboW1".
			SynoRoRoot.Loader.ActiveLevel = 3;
			Clips("TurboW1");
			Trigger("Turbo_Boost", trigger => trigger.appendWorldTag = true, typeof(GetTurboCondition));
			GameObject turbo = new GameObject("Turbo", typeof(Animator), typeof(TurboController), typeof(BoxCollider2D));
			Player.RunFrames(2);
			// Nothing plays until the pickup happens.
			Assert.Empty(Player.MoviesPlayed);

			// Sends the vehicle the collision message with the turbo's collider, as a physics
			// contact with the pickup would.
			level.PlayerVehicleController.gameObject.SendMessage("OnTriggerEnter2D", turbo.GetComponent<Collider2D>());
			Player.Frame();

			Assert.Equal(new[] { Clip("TurboW1") }, Player.MoviesPlayed);
			Assert.Empty(Errors());
		}

		[Fact]
		public void ATriggerPlaysOnceAllItsConditionsHoldTogetherAndOnlyWhilePlayingUnlessItIsToldOtherwise()
		{
			GameController level = Level();
			// Forced tags wait only for the player, so each trigger plays as soon as its
			// conditions hold.
			SynoRoRoot.AppSettings.m_forcedPlayClipTags.AddRange(new[] { "Start", "Both", "Over", "Ended" });
			Clips("Start", "Both", "Over", "Ended");
			Trigger("Start", null, typeof(AlwaysTrueCondition));
			Trigger("Both", null, typeof(GetTurboCondition), typeof(FuelCondition));
			Trigger("Over", trigger => trigger.triggerWhenNotPlaying = true, typeof(GameOverCondition));
			Player.Frame();
			// The turbo is collected while fuel is still above 2, so "Both" does not play yet:
			// both conditions must hold on the same evaluation.
			level.TurboCollected.Invoke();
			Player.RunUntil(() => level.PlayerVehicleController.RemainingFuel < 2f, 300);
			Player.Frame();
			Assert.Equal(new[] { Clip("Start") }, Player.MoviesPlayed);

			// A second pickup now that fuel is low meets both conditions at once.
			level.TurboCollected.Invoke();
			Player.Frame();
			Assert.Equal(new[] { Clip("Start"), Clip("Both") }, Player.MoviesPlayed);

			// Out of fuel for the 1-second limit ends the game.
			Assert.True(Player.RunUntil(() => level.gameStatus == GameController.GameStatus.OutOfFuel, 300));
			Trigger("Ended", null, typeof(AlwaysTrueCondition));
			Player.RunFrames(2);
			// "Over" may play after the game has ended; "Ended" was added after the end, while not
			// playing, so it never plays.
			Assert.Equal(new[] { Clip("Start"), Clip("Both"), Clip("Over") }, Player.MoviesPlayed);
			Assert.Empty(Errors());
		}

		// A condition on a level object, as a trigger's child would be.
		static T Condition<T>(System.Action<T> edit = null) where T : BaseCondition
		{
			// The condition is made without a trigger, so the test drives its Evaluate itself.
			T condition = new GameObject(typeof(T).Name, typeof(T)).GetComponent<T>();
			edit?.Invoke(condition);
			return condition;
		}

		// On how many of the next frames the condition held, evaluated once a frame as its trigger does.
		static int Held(BaseCondition condition, int frames = 2)
		{
			int held = 0;
			for (int i = 0; i < frames; i++)
			{
				Player.Frame();
				// A frame runs before each evaluation, so the condition sees that frame's events
				// and timers.
				held += condition.Evaluate() ? 1 : 0;
			}
			return held;
		}

		[Fact]
		public void FlipLandingAndPickupConditionsHoldOnceOnTheirEvent()
		{
			GameController level = Level();
			BackFlipCondition back = Condition<BackFlipCondition>(flip => flip.quantity = BackFlipCondition.BackFlipQty.Two);
			FrontFlipCondition front = Condition<FrontFlipCondition>(flip => flip.quantity = FrontFlipCondition.FrontFlipQty.ThreeOrMore);
			GoodLandingCondition landing = Condition<GoodLandingCondition>(good => good.m_comboFactor = 2);
			GetFuelCondition fuel = Condition<GetFuelCondition>();
			GetTurboCondition turbo = Condition<GetTurboCondition>();
			AlwaysTrueCondition always = Condition<AlwaysTrueCondition>();
			Player.Frame();

			level.BackFlipDetected.Invoke(1);
			// The quantity Two needs exactly two flips: one does not hold, and two holds for one
			// frame only.
			Assert.Equal(0, Held(back));
			level.BackFlipDetected.Invoke(2);
			Assert.Equal(1, Held(back));

			level.FrontFlipDetected.Invoke(2);
			Assert.Equal(0, Held(front));
			level.FrontFlipDetected.Invoke(3);
			// As these asserts show, ThreeOrMore holds for 3, but not for a 4 right after the 3,
			// and again for a 4 after a 1.
			Assert.Equal(1, Held(front));
			level.FrontFlipDetected.Invoke(4);
			Assert.Equal(0, Held(front));
			level.FrontFlipDetected.Invoke(1);
			level.FrontFlipDetected.Invoke(4);
			Assert.Equal(1, Held(front));

			level.GoodLanding.Invoke(3);
			// The landing must match the combo factor 2 exactly: 3 does not hold.
			Assert.Equal(0, Held(landing));
			level.GoodLanding.Invoke(2);
			Assert.Equal(1, Held(landing));

			level.FuelCollected.Invoke(2.5f);
			// 2.5 fuel does not match this condition, while 2 holds for one frame.
			Assert.Equal(0, Held(fuel));
			level.FuelCollected.Invoke(2f);
			Assert.Equal(1, Held(fuel));

			level.TurboCollected.Invoke();
			Assert.Equal(1, Held(turbo));
			// The always-true condition holds on every frame: 3 of 3.
			Assert.Equal(3, Held(always, 3));
		}

		[Fact]
		public void DamageConditionsHoldByTheHitsSourceSizeAndTimeAndTheLifeLeft()
		{
			GameController level = Level();
			BigHitCondition hit = Condition<BigHitCondition>(big =>
			{
				big.m_damageSource = VehicleDamage.DamageSource.Bullet;
				big.m_damagePercentage = 30f;
				big.m_time = 1f;
			});
			LifeCondition life = Condition<LifeCondition>();
			GameOverCondition byEnvironment = Condition<GameOverCondition>(over => over.m_condition = GameOverCondition.GameOverConditionEnum.DeathByEnvironment);
			GameOverCondition byEnemies = Condition<GameOverCondition>(over => over.m_condition = GameOverCondition.GameOverConditionEnum.DeathByEnemies);
			Player.Frame();
			VehicleDamage damage = level.PlayerVehicleController.VehicleDamage;

			// Only bullet damage counts: 20 from bullets, which is under 30% of 100 life, and the
			// 15 from the environment is ignored.
			damage.TakeGlobalDamage(20f, VehicleDamage.DamageSource.Bullet);
			damage.TakeGlobalDamage(15f, VehicleDamage.DamageSource.Environment);
			Assert.Equal(0, Held(hit));
			// 20 + 15 = 35 bullet damage within the one-second window reaches 30%, so it holds for
			// one frame.
			damage.TakeGlobalDamage(15f, VehicleDamage.DamageSource.Bullet);
			Assert.Equal(1, Held(hit, 1));
			Player.RunFrames(60);
			// Once 60 frames have passed, the window is over and the hit no longer holds.
			Assert.Equal(0, Held(hit));

			// Life is now 100 - 50 = 50, and the condition does not hold over 90 frames.
			Assert.Equal(0, Held(life, 90));
			damage.TakeGlobalDamage(10f, VehicleDamage.DamageSource.Environment);
			Assert.Equal(0, Held(life, 50));
			// At 40 life it stays false for 50 frames and holds from about 61 frames on, so it is
			// asserted on the two frames after 11 more.
			Held(life, 11);
			Assert.Equal(2, Held(life));

			// 40 pool damage takes life to 0; it reads as death by environment and not by enemies,
			// and the life condition no longer holds.
			damage.TakeGlobalDamage(40f, VehicleDamage.DamageSource.Pool);
			Assert.Equal(0, Held(life));
			Assert.Equal(new[] { 2, 0 }, new[] { Held(byEnvironment), Held(byEnemies) });
		}

		// An enemy or the boss as the level spawns it, its health from the config's definitions: the boss inactive until it
		// appears, an enemy placed where its animation takes it.
		static T Foe<T>(string health, Vector3 position, bool active = true) where T : MonoBehaviour
		{
			GameObject prefab = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject(typeof(T).Name, typeof(Animator), typeof(T));
				// The health definition name is looked up as a public field of the foe type, so
				// both foe types must have one.
				typeof(T).GetField("m_healthDefinitionName").SetValue(go.GetComponent<T>(), health);
				// The prefab's active state is copied by Instantiate, so an inactive boss starts
				// inactive.
				go.SetActive(active);
				return go;
			});
			T foe = Object.Instantiate(prefab).GetComponent<T>();
			foe.transform.position = position;
			return foe;
		}

		[Fact]
		public void KillAndEnemyConditionsHoldBySpreesEnemiesOnScreenAndTheBossDeath()
		{
			GameController level = Level();
			BossController boss = Foe<BossController>("Boss", Vector3.zero, false);
			level.ConfigureBoss(boss);
			EnemiesKilledCondition kills = Condition<EnemiesKilledCondition>(spree =>
			{
				spree.m_enemiesToKill = 2;
				spree.time = 1f;
			});
			ObstaclesKilledCondition obstacles = Condition<ObstaclesKilledCondition>(spree => spree.time = 1f);
			EnemiesQtyCondition onScreen = Condition<EnemiesQtyCondition>(qty => qty.m_enemiesCount = 2);
			EnemiesOutOfRangeCondition outOfRange = Condition<EnemiesOutOfRangeCondition>(range => range.time = 0.5f);
			BossKilledCondition bossKilled = Condition<BossKilledCondition>();
			GameOverCondition byBoss = Condition<GameOverCondition>(over => over.m_condition = GameOverCondition.GameOverConditionEnum.DeathByBoss);
			GameOverCondition byEnemies = Condition<GameOverCondition>(over => over.m_condition = GameOverCondition.GameOverConditionEnum.DeathByEnemies);
			Player.Frame();

			level.EnemyKilled.Invoke();
			// A single kill with 2 needed does not hold.
			Assert.Equal(0, Held(kills, 70));
			level.EnemyKilled.Invoke();
			// The second kill comes 70 frames after the first, beyond the 1-second spree window,
			// so it does not hold either.
			Assert.Equal(0, Held(kills));
			level.EnemyKilled.Invoke();
			// The third kill comes right after the second, making two within the window; it holds
			// on 55 frames in a row and stops within the next 10.
			Assert.Equal(55, Held(kills, 55));
			Held(kills, 10);
			Assert.Equal(0, Held(kills));
			level.ObstacleKilled.Invoke();
			// With the default count, one obstacle holds in the same way.
			Assert.Equal(55, Held(obstacles, 55));
			Held(obstacles, 10);
			Assert.Equal(0, Held(obstacles));
			// A spree that passes its target between two evaluations still holds.
			level.ObstacleKilled.Invoke();
			level.ObstacleKilled.Invoke();
			level.EnemyKilled.Invoke();
			level.EnemyKilled.Invoke();
			level.EnemyKilled.Invoke();
			Assert.Equal(new[] { 2, 2 }, new[] { Held(obstacles), Held(kills) });

			// No enemies yet, so the out-of-range condition does not hold.
			Assert.Equal(0, Held(outOfRange, 60));
			Vector3 inView = level.Camera.transform.position;
			inView.z = 0f;
			Foe<EnemyController>("Enemy", inView);
			// One enemy is in the camera's view and one is 100 units to the side.
			EnemyController away = Foe<EnemyController>("Enemy", inView + new Vector3(100f, 0f, 0f));
			// One enemy on screen is below the count of 2, and the far one must stay out of range
			// for half a second before the condition holds.
			Assert.Equal(0, Held(onScreen) + Held(outOfRange, 29));
			Assert.Equal(2, Held(outOfRange));
			// Moving the far enemy into view puts two on screen.
			away.transform.position = inView;
			Assert.Equal(2, Held(onScreen));

			boss.gameObject.SetActive(true);
			Player.Frame();
			// 100 bullet damage takes the player to 0 life while the boss is active, which these
			// asserts read as death by the boss and not by enemies.
			level.PlayerVehicleController.VehicleDamage.TakeGlobalDamage(100f, VehicleDamage.DamageSource.Bullet);
			boss.OnHitableTookHit(null, 500f);
			boss.Die();
			// After 500 damage, Die does not count as the boss being killed; after 600 more it
			// does.
			Assert.False(bossKilled.Evaluate());
			boss.OnHitableTookHit(null, 600f);
			boss.Die();
			Assert.Equal(new[] { 2, 2, 0 }, new[] { Held(bossKilled), Held(byBoss), Held(byEnemies) });
			Assert.Empty(Errors());
		}

		[Fact]
		public void VehicleConditionsHoldByItsSpeedTurboAndFuel()
		{
			GameController level = Level();
			TimedSpeedCondition slow = Condition<TimedSpeedCondition>(speed =>
			{
				speed.minSpeed = 0.2f;
				speed.maxSpeed = 0.5f;
				speed.time = 0.5f;
			});
			InputWithoutTurboCondition noTurbo = Condition<InputWithoutTurboCondition>();
			FuelCondition fuel = Condition<FuelCondition>();
			Player.Frame();
			// A full tank of 4 does not hold the fuel condition.
			Assert.False(fuel.Evaluate());
			Rigidbody2D body = level.PlayerVehicleController.GetComponent<Rigidbody2D>();
			VehiclePhysics physics = level.PlayerVehicleController.VehiclePhysics;

			body.velocity = new Vector2(3f, 0f);
			// At speed 3, inside this condition's range, it holds only after half a second in
			// range: not on the first 29 frames, then on the next 2.
			Assert.Equal(0, Held(slow, 29));
			Assert.Equal(2, Held(slow));
			body.velocity = new Vector2(6f, 0f);
			// Speed 6 is outside the range, and going back to 3 restarts the wait.
			Assert.Equal(0, Held(slow));
			body.velocity = new Vector2(3f, 0f);
			Assert.Equal(0, Held(slow, 29));

			Player.SetButton("Turbo", true);
			level.TurboUsedWhileOutOfTurbo.Invoke();
			// Pressing turbo while some is left does not hold.
			Assert.Equal(0, Held(noTurbo));
			// Set through reflection to empty the turbo.
			typeof(VehiclePhysics).GetProperty("RemainingTurbo").SetValue(physics, 0f); // spent
			Assert.Equal(0, Held(noTurbo));
			level.TurboUsedWhileOutOfTurbo.Invoke();
			// With the turbo spent and still pressed, it holds on every frame.
			Assert.Equal(30, Held(noTurbo, 30));
			Player.SetButton("Turbo", false);
			// Releasing the button lets the turbo refill, and the condition stops holding.
			Assert.True(Player.RunUntil(() => physics.RemainingTurbo > 0f, 120));
			Assert.Equal(0, Held(noTurbo));

			// The tank of 4 drains below 2, and the fuel condition then holds.
			Assert.True(Player.RunUntil(() => level.PlayerVehicleController.RemainingFuel < 2f, 60));
			Assert.Equal(2, Held(fuel));
		}
	}
}
