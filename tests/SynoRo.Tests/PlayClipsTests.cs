// The PlayClips part: the media SDK bridge against the SDK stand-in's local content folder, clips played by tag,
// the media players, and the condition triggers on a level's objects.
using System.Collections;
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
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		const string GameChannel = "f0001_android", SharedChannel = "channel_brinetro_android";
		readonly string m_content = Path.Combine(Path.GetTempPath(), "pcc" + System.Guid.NewGuid().ToString("N"));

		public override void Dispose()
		{
			if (Directory.Exists(m_content))
			{
				Directory.Delete(m_content, true);
			}
		}

		// A media on the content server: one file in its folder, listed with its groups and tags.
		void Media(string channel, string id, string groups, string tags = "")
		{
			Directory.CreateDirectory(Path.Combine(m_content, channel, id));
			File.WriteAllText(Path.Combine(m_content, channel, id, id + ".bin"), id);
			File.AppendAllText(Path.Combine(m_content, channel, "media.txt"), id + "|" + groups + "|" + tags + "\n");
		}

		static string Local(string channel, string id)
		{
			return Path.Combine(Application.persistentDataPath, "playclips", channel, id, id + ".bin");
		}

		// The game launched and game F0001 chosen, as the discovery screen does behind the licence check.
		static void Start(string id = "F0001")
		{
			Boot();
			typeof(SynoRoRoot).GetMethod("SetupGame", Any).Invoke(null, new object[] { id });
		}

		static bool Run(IEnumerator routine, int frames = 600)
		{
			bool done = false;
			HYRoot.StartCo(Wrap(routine, () => done = true));
			return Player.RunUntil(() => done, frames);
		}

		static IEnumerator Wrap(IEnumerator routine, System.Action end)
		{
			yield return HYRoot.StartCo(routine);
			end();
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, Any).SetValue(target, value);
		}

		static GameObject Child(GameObject parent, string name, params System.Type[] types)
		{
			GameObject go = new GameObject(name, types);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		// A level as its scene holds it: the game controller with its start point, which spawns the level settings' vehicle
		// (a body part, a driver seat and an influencer seat whose passenger aims with a shooter) and the gameplay camera.
		static GameController Level()
		{
			Start();
			SetStatic(typeof(GameController), "m_uniqueInstance", null);
			GameObject car = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Car", typeof(Rigidbody2D), typeof(VehiclePhysics), typeof(VehicleInput), typeof(VehicleController), typeof(VehicleDamage), typeof(VehicleAudio));
				VehiclePhysics physics = go.GetComponent<VehiclePhysics>();
				physics.m_frontWheelSetups = physics.m_rearWheelSetups = new VehiclePhysics.WheelSetup[0];
				physics.m_maxSpeed = 10f;
				VehicleDamage damage = go.GetComponent<VehicleDamage>();
				damage.m_vehicle = go.GetComponent<VehicleController>();
				damage.m_lifeDeterminedByPart = Child(go, "Body", typeof(DamageablePart)).GetComponent<DamageablePart>();
				damage.m_lifeDeterminedByPart.m_life = 100f;
				Seat driver = Child(go, "DriverSeat", typeof(Seat)).GetComponent<Seat>();
				Seat influencer = Child(go, "InfluencerSeat", typeof(Seat)).GetComponent<Seat>();
				Set(influencer, "m_seatRole", SeatRole.Influencer);
				GameObject passenger = Child(influencer.gameObject, "Influencer", typeof(Rigidbody2D), typeof(PassengerController));
				PassengerController pc = passenger.GetComponent<PassengerController>();
				pc.m_visualsRoot = Child(passenger, "Visuals", typeof(Animator));
				pc.m_aimingGameObject = Child(passenger, "Aim", typeof(Animator), typeof(ShooterController));
				pc.m_aimingJoint = pc.m_aimingGameObject.AddComponent<RotatingWeightAnimation>();
				Set(influencer, "m_passenger", pc);
				Set(go.GetComponent<VehicleController>(), "m_seats", new[] { driver, influencer });
				return go;
			});
			VehicleCustomization custom = ScriptableObject.CreateInstance<VehicleCustomization>();
			custom.m_vehiclePrefab = car.GetComponent<VehicleController>();
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = custom;
			SynoRoRoot.AppSettings.m_gameplayCameraPrefab = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("GameplayCamera", typeof(Camera), typeof(FollowCamera));
				go.GetComponent<FollowCamera>().m_aspectRatioCorrector = Child(go, "Corrector").transform;
				Set(go.GetComponent<FollowCamera>(), "m_settings", ScriptableObject.CreateInstance<CameraSettings>());
				return go;
			}).GetComponent<FollowCamera>();
			SynoRoRoot.AppSettings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 1f, flippedOverMaxDuration = 5f };
			GameController controller = new GameObject("GameController").AddComponent<GameController>();
			controller.m_gravity = Vector2.zero;
			controller.m_startingPoint = new GameObject("Start").transform;
			Player.Frame();
			return controller;
		}

		[Fact]
		public void DownloadsTheBundlesAndFirstSessionFromTheContentServer()
		{
			Directory.CreateDirectory(m_content);
			Media(SharedChannel, "commondb_android", "bundle_android");
			Media(GameChannel, "gamedb_android", "bundle_android");
			Media(GameChannel, "clip1", "session1", "Intro");
			Player.SetPlayClipsContentFolder(m_content);
			Start();
			PlayClipsManager.SendSession();
			Assert.True(Run(PlayClipsManager.DownLoadAll()));
			Assert.True(PersistentData.IsSharedBundleDownloaded && PersistentData.IsGameBundleDownloaded && PersistentData.IsMediaBundleDownloaded);
			Assert.Equal(Local(GameChannel, "gamedb_android"), PlayClipsManager.GetFullBDPath());
			Assert.Equal(Local(SharedChannel, "commondb_android"), PlayClipsManager.GetSharedBDPath());
			Assert.Equal("file://" + Local(GameChannel, "clip1"), PlayClipsManager.PlayClipsWrapper.GetPlayClipPathByTag("Intro"));
			Assert.Equal(new[] { "SESSION|uandco|1|" + GameChannel }, Player.PlayClipsEvents);
			Assert.Empty(Errors());
		}
	
		// The game's clips, tagged as named, downloaded with the first session of game F0001.
		void Clips(params string[] tags)
		{
			foreach (string tag in tags)
			{
				Media(GameChannel, "clip" + tag, "session1", tag);
			}
			Player.SetPlayClipsContentFolder(m_content);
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

			actor.SendMessage("PlayClip", "GoodLuck");
			Player.Frame();

			Assert.Equal(new[] { Clip("GoodLuck") }, Player.MoviesPlayed);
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

			PlayClipsManager.PlayClip("Low", 1f);
			PlayClipsManager.PlayClip("High", 5f);
			PlayClipsManager.PlayClip("Low", 2f);
			Player.RunFrames(2);
			PlayClipsManager.PlayClip("Late", 9f);
			PlayClipsManager.PlayClip("Forced", 0f, true);
			Player.RunFrames(2);
			Assert.Equal(new[] { Clip("High"), Clip("Forced") }, Player.MoviesPlayed);

			Player.RunFrames(29 * 60);
			PlayClipsManager.PlayClip("Late", 9f);
			Player.RunFrames(60);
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
			Assert.Equal(3, Player.MoviesPlayed.Count);
		}

		[Fact]
		public void VideoCopyTextureShowsTheVideoTextureWhileTheClipPlays()
		{
			MediaPlayerCtrl player = new GameObject("Video", typeof(MediaPlayerCtrl)).GetComponent<MediaPlayerCtrl>();
			VideoCopyTexture copy = new GameObject("Screen", typeof(MeshRenderer), typeof(VideoCopyTexture)).GetComponent<VideoCopyTexture>();
			copy.m_srcVideo = player;
			int ends = 0;
			player.OnEnd += () => ends++;
			Player.Frame();
			Assert.Null(copy.GetComponent<MeshRenderer>().material.mainTexture);

			player.Load("file:///clip.mp4");
			Player.Frame();
			Assert.Same(player.GetVideoTexture(), copy.GetComponent<MeshRenderer>().material.mainTexture);
			Player.RunFrames(2);
			Assert.False(player.isPlayingClip());
			Assert.Equal(1, ends);
		}
	}
}
