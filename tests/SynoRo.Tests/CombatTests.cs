// Combat: definitions, shooters and guns, bullets and laser, enemies and bosses, animation events, effects.
// A level is built as its scene and prefabs would hold it: a GameController with a visual layer and an
// items factory, the player vehicle with an influencer who shoots, and the gameplay camera.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using FENVEVEX;
using SynoRo;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	public class CombatTests : GameTest
	{
		const int PlayerBullets = 8, EnemyBullets = 9, VehicleLayer = 10, EnemyLayer = 11;

		GameController m_game;

		public override void Dispose()
		{
			UserSettings.m_enemiesTakeDamage = true;
		}

		// Sets a private serialized field as the inspector does.
		static void Set(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		static T Add<T>(string name, Transform parent, int layer = 0) where T : Component
		{
			GameObject go = new GameObject(name);
			go.layer = layer;
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			return go.AddComponent<T>();
		}

		// A definition from its config entry (' for "), added beside those the config gave.
		static T Define<T>(System.Collections.Generic.Dictionary<string, T> definitions, string json) where T : ScriptableObject
		{
			T definition = ScriptableObject.CreateInstance<T>();
			typeof(T).GetMethod("InitializeFromJSon").Invoke(definition, new object[] { new JSonObject((Hashtable)FENVEVEX.Json.jsonDecode(json.Replace('\'', '"'))) });
			definitions[definition.name] = definition;
			return definition;
		}

		// The game's boot with bullet layers and the gameplay camera in Globals, a full game chosen, and the level scene.
		void StartLevel(WeaponController influencerWeapon = null, string gameID = "F0001", Action level = null)
		{
			Physics2D.IgnoreLayerCollision(PlayerBullets, PlayerBullets);
			Physics2D.IgnoreLayerCollision(PlayerBullets, EnemyBullets);
			Physics2D.IgnoreLayerCollision(EnemyBullets, EnemyBullets);
			Physics2D.IgnoreLayerCollision(PlayerBullets, VehicleLayer);
			Physics2D.IgnoreLayerCollision(EnemyBullets, EnemyLayer);
			FollowCamera cameraPrefab = Player.BuildPrefab(() =>
			{
				FollowCamera camera = Add<Camera>("GameplayCamera", null).gameObject.AddComponent<FollowCamera>();
				camera.gameObject.tag = "MainCamera";
				camera.transform.position = new Vector3(0f, 0f, -10f);
				camera.m_aspectRatioCorrector = new GameObject("AspectRatioCorrector").transform;
				camera.m_aspectRatioCorrector.SetParent(camera.transform, false);
				CameraSettings cameraSettings = ScriptableObject.CreateInstance<CameraSettings>();
				cameraSettings.zoomNotches = new[] { new CameraSettings.ZoomNotch { zoom = 1f } };
				Set(camera, "m_settings", cameraSettings);
				camera.gameObject.AddComponent<SpotlightEffect>();
				return camera.gameObject;
			}).GetComponent<FollowCamera>();
			Boot(globals =>
			{
				AppSettings settings = globals.GetComponent<AppSettings>();
				settings.m_playerBulletsLayer = PlayerBullets;
				settings.m_enemyBulletsLayer = EnemyBullets;
				settings.m_gameplayCameraPrefab = cameraPrefab;
				settings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 5f, flippedOverMaxDuration = 5f, flippedOverMaxSpeed = 1f };
				Set(settings, "m_items", new[] { Player.BuildPrefab(() => Add<SpriteRenderer>("Sprite", new GameObject("Coin", typeof(Animator), typeof(CoinController)).transform).transform.parent.gameObject) });
			});
			Player.Frame();
			typeof(SynoRoRoot).GetMethod("SetupGame", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { gameID });
			SynoRoRoot.ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Landscape;

			VehicleCustomization customization = ScriptableObject.CreateInstance<VehicleCustomization>();
			customization.m_vehiclePrefab = Player.BuildPrefab(BuildVehicle).GetComponent<VehicleController>();
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = customization;
			SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab = influencerWeapon;

			Player.RegisterScene("Level", () =>
			{
				GameObject go = new GameObject("GameController");
				m_game = go.AddComponent<GameController>();
				m_game.m_startingPoint = new GameObject("StartingPoint").transform;
				Set(m_game, "m_defaultVisualLayer", Add<VisualLayer>("DefaultVisualLayer", null));
				Set(Add<ItemsFactory>("ItemsFactory", go.transform), "m_SpriteItems", new Sprite[1]);
				level?.Invoke();
			});
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Level");
			Player.Frame();
		}

		static GameObject BuildVehicle()
		{
			GameObject go = new GameObject("Vehicle");
			go.layer = VehicleLayer;
			go.AddComponent<Rigidbody2D>().gravityScale = 0f;
			go.AddComponent<VehiclePhysics>();
			go.AddComponent<VehicleInput>();
			go.AddComponent<VehicleDamage>();
			go.AddComponent<VehicleAudio>();
			Hitable body = Add<Hitable>("Body", go.transform, VehicleLayer);
			body.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
			go.GetComponent<VehicleDamage>().m_lifeDeterminedByPart = body.gameObject.AddComponent<DamageablePart>();
			go.GetComponent<VehicleDamage>().m_lifeDeterminedByPart.m_life = 100f;

			PassengerController influencer = Add<PassengerController>("Influencer", go.transform, VehicleLayer);
			influencer.gameObject.AddComponent<Rigidbody2D>();
			influencer.m_visualsRoot = Add<Animator>("Visuals", influencer.transform).gameObject;
			influencer.m_aimingJoint = Add<RotatingWeightAnimation>("Shoulder", influencer.transform);
			influencer.m_aimingGameObject = Add<Animator>("Aiming", influencer.m_aimingJoint.transform).gameObject;
			ShooterController shooter = influencer.m_aimingGameObject.AddComponent<ShooterController>();
			shooter.m_targetCategory = ShooterController.TargetCategory.Enemies;
			shooter.m_builtInWeapons = new ShooterController.BuiltInWeaponData[0];
			shooter.m_weaponSpawnPoint = shooter.transform;

			Seat driver = Add<Seat>("DriverSeat", go.transform);
			Set(driver, "m_seatRole", SeatRole.Driver);
			Seat influencerSeat = Add<Seat>("InfluencerSeat", go.transform);
			Set(influencerSeat, "m_seatRole", SeatRole.Influencer);
			Set(influencerSeat, "m_passenger", influencer);

			VehicleController vehicle = go.AddComponent<VehicleController>();
			vehicle.m_fuelCapacity = 1000f;
			Set(vehicle, "m_seats", new[] { driver, influencerSeat });
			go.GetComponent<VehiclePhysics>().m_frontWheelSetups = new VehiclePhysics.WheelSetup[0];
			go.GetComponent<VehiclePhysics>().m_rearWheelSetups = new VehiclePhysics.WheelSetup[0];
			return go;
		}

		// A gun firing bullets of the given definitions and controller from its muzzle, as its prefab holds it.
		static GunController Gun<TBullet>(Transform parent, string weapon = "Gun", string bullet = "Standard") where TBullet : BulletController
		{
			GunController gun = Add<GunController>("Gun", parent);
			gun.m_weaponDefinitionName = weapon;
			gun.m_bulletDefinitionName = bullet;
			gun.m_bulletSpawn = Add<Transform>("Muzzle", gun.transform);
			GameObject go = Player.BuildPrefab(() => new GameObject("Bullet", typeof(Animator), typeof(CircleCollider2D)));
			go.GetComponent<CircleCollider2D>().radius = 0.1f;
			gun.m_bulletPrefab = go.AddComponent<TBullet>();
			return gun;
		}

		static GunController GunPrefab<TBullet>(string weapon = "Gun", string bullet = "Standard") where TBullet : BulletController
		{
			return Player.BuildPrefab(() => Gun<TBullet>(null, weapon, bullet).gameObject).GetComponent<GunController>();
		}

		// An enemy as its prefab holds it.
		static GameObject EnemyPrefab(string health = "Enemy", Action<EnemyController> build = null)
		{
			return Player.BuildPrefab(() =>
			{
				EnemyController prefab = new GameObject("Enemy", typeof(Animator)).AddComponent<EnemyController>();
				prefab.m_healthDefinitionName = health;
				Add<Hitable>("Body", prefab.transform, EnemyLayer).gameObject.AddComponent<BoxCollider2D>();
				build?.Invoke(prefab);
				return prefab.gameObject;
			});
		}

		// An enemy placed where its path animation puts it.
		static EnemyController SpawnEnemy(Vector3 position, string health = "Enemy", Action<EnemyController> build = null)
		{
			EnemyController enemy = UnityEngine.Object.Instantiate(EnemyPrefab(health, build)).GetComponent<EnemyController>();
			enemy.transform.position = position;
			return enemy;
		}

		// The physics engine reports a collider entering the shooter's range trigger.
		static void Enter(ShooterController shooter, Component target)
		{
			shooter.gameObject.SendMessage("OnTriggerEnter2D", target.GetComponentInChildren<Collider2D>());
		}

		ShooterController InfluencerShooter
		{
			get { return m_game.PlayerVehicleController.Seats[SeatRole.Influencer].Passenger.ShooterController; }
		}

		[Fact]
		public void InfluencerShootsTheNearestEnemyInRangeUntilItDies()
		{
			StartLevel(GunPrefab<LinearMotionBulletController>());
			ShooterController shooter = InfluencerShooter;
			GunController gun = shooter.GetComponentInChildren<GunController>();
			EnemyController far = SpawnEnemy(new Vector3(12f, 0f, 0f)), near = SpawnEnemy(new Vector3(8f, 2f, 0f));
			float angle = -1f;
			shooter.AimAngleChangedEvent.AddListener(a => angle = a);
			int shots = 0, kills = 0;
			gun.WeaponFiredEvent.AddListener(() => shots++);
			m_game.EnemyKilled.AddListener(() => kills++);
			Enter(shooter, far);
			Enter(shooter, near);

			Player.Frame();
			Assert.Equal(284.04f, angle, 2);
			Assert.Same(near.GetComponentInChildren<Hitable>().gameObject, gun.Target);
			Assert.Equal(1, shots);
			BulletController bullet = UnityEngine.Object.FindObjectsOfType<BulletController>()[0];
			Assert.Equal(PlayerBullets, bullet.gameObject.layer);
			Assert.True(Player.RunUntil(() => near.GetComponent<Animator>().GetBool("Hit"), 60));
			Assert.True(Player.RunUntil(() => kills == 1, 600));
			Assert.Empty(Errors());
		}
		class Near : System.Collections.Generic.IEqualityComparer<float>
		{
			public bool Equals(float a, float b) { return Math.Abs(a - b) < 0.1f; }
			public int GetHashCode(float a) { return 0; }
		}

		static float Angle(BulletController bullet)
		{
			return (float)Math.Atan2(bullet.WorldDirection.y, bullet.WorldDirection.x) * Mathf.Rad2Deg;
		}

		[Fact]
		public void ShooterTargetsVulnerableTargetsInTheSafeframeAndTellsWhenItGainsOrLosesOne()
		{
			StartLevel(GunPrefab<LinearMotionBulletController>());
			ShooterController shooter = InfluencerShooter;
			WeaponController gun = shooter.GetComponentInChildren<WeaponController>();
			EnemyController shielded = SpawnEnemy(new Vector3(5f, 0f, 0f)), offscreen = SpawnEnemy(new Vector3(30f, 0f, 0f)), enemy = SpawnEnemy(new Vector3(10f, 0f, 0f));
			shielded.GetComponentInChildren<Hitable>().m_damageMultiplier = 0f;
			System.Collections.Generic.List<bool> acquired = new System.Collections.Generic.List<bool>();
			shooter.TargetAcquiredEvent.AddListener(acquired.Add);
			Enter(shooter, shielded);
			Enter(shooter, offscreen);
			Player.RunFrames(2);
			Assert.False(gun.IsTriggerPulled);
			Assert.False(shooter.HasNearbyTargets && acquired.Count > 0);

			Enter(shooter, enemy);
			Player.RunFrames(3);
			Assert.True(gun.IsTriggerPulled);
			shooter.m_shootingEnabled = false;
			shooter.IgnoreTargets = true;
			Player.Frame();
			Assert.Null(gun.Target);
			shooter.IgnoreTargets = false;
			Player.Frame();
			Assert.False(gun.IsTriggerPulled);
			Assert.NotNull(gun.Target);
			shooter.gameObject.SendMessage("OnTriggerExit2D", enemy.GetComponentInChildren<Collider2D>());
			Player.Frame();
			Assert.Null(gun.Target);
			Assert.Equal(new[] { true, false, true, false }, acquired);
		}

		[Fact]
		public void GunAimsAsItsShooterSaysAndShootsAsItsWeaponDefinitionSays()
		{
			Define(WeaponDefinitionManager.Definitions, "{'ID':'Triple','RandomAngle':false,'BulletsDispersionAngle':10,'BulletsPerShot':'ThreeBullets','DelayBetweenShots':0.25}");
			Define(WeaponDefinitionManager.Definitions, "{'ID':'Spread','RandomAngle':true,'BulletsDispersionAngle':20,'BulletsPerShot':'OneBullet','DelayBetweenShots':1}");
			StartLevel(GunPrefab<LinearMotionBulletController>("Triple"));
			ShooterController shooter = InfluencerShooter;
			EnemyController enemy = SpawnEnemy(new Vector3(8f, 2f, 0f));
			int shots = 0;
			shooter.GetComponentInChildren<WeaponController>().WeaponFiredEvent.AddListener(() => shots++);
			Enter(shooter, enemy);
			Player.Frame();
			BulletController[] bullets = UnityEngine.Object.FindObjectsOfType<BulletController>();
			Assert.Equal(3, bullets.Length);
			float aim = (float)Math.Atan2(2f, 8f) * Mathf.Rad2Deg;
			Assert.Equal(new[] { aim - 10f, aim, aim + 10f }, bullets.Select(Angle).OrderBy(a => a), new Near());
			Player.RunFrames(59);
			Assert.Equal(4, shots);

			shooter.m_aimEnabled = false;
			shooter.ChangeWeapon(GunPrefab<LinearMotionBulletController>("Spread"));
			foreach (BulletController b in UnityEngine.Object.FindObjectsOfType<BulletController>()) UnityEngine.Object.Destroy(b.gameObject);
			Player.RunFrames(2);
			float angle = Angle(UnityEngine.Object.FindObjectsOfType<BulletController>()[0]);
			Assert.InRange(angle, -10f, 10f);
			Assert.NotEqual(0f, angle);
		}

		[Theory, InlineData(true), InlineData(false)]
		public void PredictedAimHitsATargetThatTheCurrentAimMisses(bool predict)
		{
			{
				StartLevel();
				InfluencerShooter.predictTargetPos = predict;
				InfluencerShooter.ChangeWeapon(GunPrefab<LinearMotionBulletController>());
				EnemyController enemy = SpawnEnemy(new Vector3(8f, 0f, 0f));
				Func<bool> moveUntilHit = () =>
				{
					enemy.transform.position += new Vector3(0f, 4f * Time.deltaTime, 0f);
					return enemy.GetComponent<Animator>().GetBool("Hit");
				};
				Player.RunUntil(moveUntilHit, 5);
				Enter(InfluencerShooter, enemy);
				bool hit = Player.RunUntil(moveUntilHit, 60);
				Assert.Equal(predict, hit);
			}
		}

		[Fact]
		public void EnemyTurretShootsThePlayerVehicleThroughOtherEnemies()
		{
			StartLevel(GunPrefab<LinearMotionBulletController>());
			EnemyController other = SpawnEnemy(new Vector3(5f, 0f, 0f));
			EnemyController turret = SpawnEnemy(new Vector3(10f, 0f, 0f), build: enemy =>
			{
				ShooterController shooter = Add<ShooterController>("Turret", enemy.transform);
				shooter.m_targetCategory = ShooterController.TargetCategory.Player;
				shooter.m_animator = enemy.GetComponent<Animator>();
				shooter.m_animatorFireParameter = "Fire";
				shooter.m_defaultBuiltInWeapon = 0;
				shooter.m_builtInWeapons = new[] { new ShooterController.BuiltInWeaponData { weaponController = Gun<LinearMotionBulletController>(shooter.transform) } };
			});
			int bulletHits = 0;
			m_game.VehicleTookDamage.AddListener(source => bulletHits += source == (int)VehicleDamage.DamageSource.Bullet ? 1 : 0);

			Assert.True(Player.RunUntil(() => bulletHits > 0, 60));
			Assert.True(turret.GetComponent<Animator>().GetBool("Fire"));
			Assert.False(other.GetComponent<Animator>().GetBool("Hit"));
			Assert.Equal(EnemyBullets, UnityEngine.Object.FindObjectsOfType<BulletController>()[0].gameObject.layer);
		}

		[Fact]
		public void ShootersChangeWeaponsAndEnemyGunsUseTheLiteWorldsDefinitions()
		{
			Define(HealthDefinitionManager.Definitions, "{'ID':'Enemy_W2','Health':50}");
			WeaponDefinition enemyWeapon = Define(WeaponDefinitionManager.Definitions, "{'ID':'Gun_W2','RandomAngle':false,'BulletsDispersionAngle':0,'BulletsPerShot':'OneBullet','DelayBetweenShots':2}");
			Define(BulletDefinitionManager.Definitions, "{'ID':'Standard_W2','BulletType':'LinearMotionBullet','MaxRange':20,'DamageDealt':1,'BlockedByShieldsOnly':false,'InitialPauseDuration':0,'EnableExplosion':'Never','ExplosionRadius':0,'ExplosionDamage':0,'Speed':5}");
			StartLevel(GunPrefab<LinearMotionBulletController>(), "A0001");
			SynoRoRoot.Loader.ActiveLevel = 7;
			ShooterController shooter = null;
			GunController[] guns = new GunController[2];
			SpawnEnemy(new Vector3(10f, 0f, 0f), "Enemy", enemy =>
			{
				shooter = Add<ShooterController>("Turret", enemy.transform);
				shooter.m_targetCategory = ShooterController.TargetCategory.Player;
				shooter.m_defaultBuiltInWeapon = 0;
				guns[0] = Gun<LinearMotionBulletController>(shooter.transform);
				guns[1] = Gun<LinearMotionBulletController>(shooter.transform);
				shooter.m_builtInWeapons = guns.Select(g => new ShooterController.BuiltInWeaponData { weaponController = g }).ToArray();
			});
			shooter = UnityEngine.Object.FindObjectsOfType<ShooterController>().Single(x => x.m_targetCategory == ShooterController.TargetCategory.Player);
			guns = shooter.GetComponentsInChildren<GunController>(true);
			Player.Frame();
			Assert.Same(WeaponDefinitionManager.FindDefinition("Gun"), InfluencerShooter.GetComponentInChildren<WeaponController>().WeaponDefinition);
			Assert.Same(enemyWeapon, guns[0].WeaponDefinition);
			Assert.True(guns[0].gameObject.activeSelf && !guns[1].gameObject.activeSelf);

			shooter.ChangeBuiltInWeapon(1);
			Assert.True(!guns[0].gameObject.activeSelf && guns[1].gameObject.activeSelf);
			Player.Frame();
			Assert.True(guns[1].IsTriggerPulled);
			Assert.Equal(AimType.PredictedTargetPosition, guns[1].AimType);

			WeaponController first = InfluencerShooter.GetComponentInChildren<WeaponController>();
			InfluencerShooter.ChangeWeapon(GunPrefab<HomingBulletController>());
			Player.Frame();
			Assert.True(first == null);
			WeaponController second = InfluencerShooter.GetComponentInChildren<WeaponController>();
			Assert.Equal(PlayerBullets, second.BulletsLayer);
			InfluencerShooter.ChangeWeapon(null);
			Player.Frame();
			Assert.True(second == null);
		}

		// A level whose influencer fires bullets 'B' of the given type with the given controller at the first of
		// the enemies placed (health 15): the others are only in the way.
		EnemyController[] Shoot<TBullet>(string type, string settings, params Vector3[] enemies) where TBullet : BulletController
		{
			Define(HealthDefinitionManager.Definitions, "{'ID':'Weak','Health':15}");
			Define(BulletDefinitionManager.Definitions, "{'ID':'B','BulletType':'" + type + "','MaxRange':20,'DamageDealt':10,'BlockedByShieldsOnly':false,'InitialPauseDuration':0,'EnableExplosion':'Never','ExplosionRadius':0,'ExplosionDamage':0,'Speed':15,'Duration':1,'Gravity':-9.8,'AngularSpeed':0,'Length':20," + settings + "}");
			StartLevel(GunPrefab<TBullet>("Gun", "B"));
			EnemyController[] placed = enemies.Select(p => SpawnEnemy(p, "Weak")).ToArray();
			Enter(InfluencerShooter, placed[0]);
			return placed;
		}

		static bool Dead(EnemyController enemy)
		{
			return enemy.GetComponent<Animator>().GetBool("Dead");
		}

		static bool Hit(Component thing)
		{
			return thing.GetComponent<Animator>().GetBool("Hit");
		}

		static void Shield(EnemyController enemy)
		{
			enemy.GetComponentInChildren<Hitable>().m_damageMultiplier = 0f;
		}

		[Fact]
		public void ExplosionsDamageWhatTheySeeInRange()
		{
			EnemyController[] e = Shoot<LinearMotionBulletController>("LinearMotionBullet", "'EnableExplosion':'OnHit','ExplosionRadius':3,'ExplosionDamage':15", new Vector3(8f, 0f, 0f), new Vector3(8.5f, 2f, 0f), new Vector3(9.5f, 0f, 0f), new Vector3(10.5f, 0f, 0f));
			Shield(e[2]);
			Assert.True(Player.RunUntil(() => Dead(e[0]), 60));
			Assert.True(Dead(e[1]));
			Assert.False(Hit(e[3]) || Dead(e[3]));
		}

		[Fact]
		public void ExplosionsAtTheEndOfTheRangeWhenAlwaysOn()
		{
			EnemyController[] e = Shoot<LinearMotionBulletController>("LinearMotionBullet", "'MaxRange':3,'EnableExplosion':'Always','ExplosionRadius':2.5,'ExplosionDamage':20", new Vector3(12f, 0f, 0f), new Vector3(3f, 2f, 0f));
			Assert.True(Player.RunUntil(() => Dead(e[1]), 30));
			Assert.True(UnityEngine.Object.FindObjectsOfType<BulletController>()[0].GetComponent<Animator>().GetBool("Disappear"));
			Assert.False(Hit(e[0]));
		}

		[Fact]
		public void PiercingBulletsDamageEachTargetOnceUntilAShieldStopsThem()
		{
			EnemyController[] e = Shoot<LinearMotionBulletController>("LinearMotionBullet", "'BlockedByShieldsOnly':true", new Vector3(7f, 0f, 0f), new Vector3(9f, 0f, 0f), new Vector3(11f, 0f, 0f), new Vector3(13f, 0f, 0f));
			Shield(e[2]);
			BulletController bullet = null;
			Assert.True(Player.RunUntil(() => (bullet = UnityEngine.Object.FindObjectsOfType<BulletController>().FirstOrDefault()) != null && Hit(bullet), 60));
			Assert.True(Hit(e[0]) && Hit(e[1]) && !Dead(e[0]) && !Dead(e[1]) && !Hit(e[3]));
			Assert.InRange(bullet.transform.position.x, 10f, 10.5f);
		}

		[Fact]
		public void ParabolicBulletsArcOntoTheTargetInTheirDuration()
		{
			EnemyController[] e = Shoot<ParabolicMotionBulletController>("ParabollicMotionBullet", "'Duration':1", new Vector3(8f, 0f, 0f));
			float top = 0f;
			Assert.False(Player.RunUntil(() => { foreach (BulletController b in UnityEngine.Object.FindObjectsOfType<BulletController>()) top = Math.Max(top, b.transform.position.y); return Hit(e[0]); }, 50));
			Assert.True(Player.RunUntil(() => Hit(e[0]), 20));
			Assert.InRange(top, 1f, 1.5f);
		}

		[Fact]
		public void HomingBulletsTurnTowardsTheirTarget()
		{
			EnemyController[] e = Shoot<HomingBulletController>("HomingBullet", "'AngularSpeed':720", new Vector3(3f, 4f, 0f));
			InfluencerShooter.m_aimEnabled = false;
			InfluencerShooter.ChangeWeapon(GunPrefab<HomingBulletController>("Gun", "B"));
			Assert.True(Player.RunUntil(() => Hit(e[0]), 60));
		}

		[Fact]
		public void LaserDamagesAlongTheBeamUpToAShield()
		{
			EnemyController[] e = Shoot<LaserBeamController>("LaserBeam", "'DamageDealt':20", new Vector3(8f, 0f, 0f), new Vector3(10f, 0f, 0f), new Vector3(12f, 0f, 0f), new Vector3(14f, 0f, 0f));
			Shield(e[2]);
			LaserBeamController prefab = (LaserBeamController)InfluencerShooter.GetComponentInChildren<GunController>().m_bulletPrefab;
			prefab.m_beamSpriteRenderer = Player.BuildPrefab(() => Add<SpriteRenderer>("Beam", prefab.transform).gameObject).GetComponent<SpriteRenderer>();
			prefab.m_beamSpriteRenderer.sprite = Sprite.Create(new Texture2D(200, 10), new Rect(0f, 0f, 200f, 10f), Vector2.zero);
			Player.RunFrames(2);
			LaserBeamController beam = UnityEngine.Object.FindObjectsOfType<LaserBeamController>()[0];
			Assert.True(Hit(beam) && Dead(e[0]) && Dead(e[1]) && !Hit(e[3]));
			Assert.Equal(11.4f / 2f, beam.m_beamSpriteRenderer.transform.localScale.x, 2);
		}

		// An action trigger of the level, as the scene holds it, that the player vehicle enters once the level runs.
		ActionTriggerController Trigger(Action<ActionTriggerController> build)
		{
			ActionTriggerController trigger = Add<ActionTriggerController>("Trigger", null);
			trigger.m_prefabsToInstantiate = new ActionTriggerController.EnemiesSpawnSettings[0];
			trigger.m_gameObjectsToEnabled = new GameObject[0];
			build(trigger);
			return trigger;
		}

		void EnterTrigger(ActionTriggerController trigger)
		{
			trigger.gameObject.SendMessage("OnTriggerEnter2D", m_game.PlayerVehicleController.GetComponentInChildren<Collider2D>());
			Player.Frame();
		}

		[Fact]
		public void TriggeredEnemiesDieOnceAndOnlyKilledOnesDropACoin()
		{
			ActionTriggerController trigger = null;
			StartLevel(level: () => trigger = Trigger(t =>
			{
				GameObject prefab = EnemyPrefab();
				t.m_prefabsToInstantiate = new[] { new ActionTriggerController.EnemiesSpawnSettings { prefab = prefab }, new ActionTriggerController.EnemiesSpawnSettings { prefab = prefab } };
				t.m_itemsSettings = ScriptableObject.CreateInstance<DroppableItemsSettings>();
				t.m_itemsSettings.itemsSettings = new[] { 1, 0 };
			}));
			int appeared = 0, kills = 0;
			m_game.EnemyAppeared.AddListener(n => appeared = n);
			m_game.EnemyKilled.AddListener(() => kills++);
			long killed = PersistentData.EnemiesKilled;
			EnterTrigger(trigger);
			Assert.Equal(2, appeared);
			EnemyController[] enemies = m_game.Enemies.ToArray();
			Hitable body = enemies[0].GetComponentInChildren<Hitable>();

			UserSettings.m_enemiesTakeDamage = false;
			body.TakeHit(1000f);
			Assert.True(Hit(enemies[0]) && !Dead(enemies[0]));
			UserSettings.m_enemiesTakeDamage = true;
			body.TakeHit(60f);
			Assert.False(Dead(enemies[0]));
			body.TakeHit(40f);
			body.TakeHit(40f);
			Assert.True(Dead(enemies[0]));
			Assert.Equal(1, kills);
			Assert.Equal(killed + 1, PersistentData.EnemiesKilled);

			enemies[0].gameObject.SendMessage("Die", null);
			enemies[1].gameObject.SendMessage("Die", null);
			Player.Frame();
			Assert.Empty(m_game.Enemies);
			Assert.Single(m_game.Camera.GetComponentsInChildren<CoinController>());
			Assert.Empty(Errors());
		}

		[Fact]
		public void BossReportsItsLifeAndDamageLevelsAndEndsTheLevelWhenKilled()
		{
			Define(HealthDefinitionManager.Definitions, "{'ID':'Weak','Health':15}");
			ActionTriggerController trigger = null;
			StartLevel(level: () =>
			{
				SynoRoRoot.LevelSettings.settings.m_bossPrefab = Player.BuildPrefab(() =>
				{
					BossController boss = new GameObject("Boss").AddComponent<BossController>();
					boss.m_healthDefinitionName = "Boss";
					boss.m_damageLevelTransitions = new[] { new BossController.DamageLevelTransition { healthPercentage = 0.75f, animationParameter = "Damaged" }, new BossController.DamageLevelTransition { healthPercentage = 0.5f, animationParameter = "Wrecked" } };
					Add<Hitable>("Core", Add<Animator>("Body", boss.transform).transform, EnemyLayer).gameObject.AddComponent<BoxCollider2D>();
					BossMinionController minion = Add<BossMinionController>("Minion", boss.transform);
					minion.m_healthDefinitionName = "Weak";
					Add<Hitable>("Core", Add<Animator>("Body", minion.transform).transform, EnemyLayer);
					return boss.gameObject;
				});
				trigger = Trigger(t => t.m_spawnLevelBoss = true);
			});
			BossController boss = m_game.BossController;
			bool appeared = false;
			m_game.BossAppeared.AddListener(() => appeared = true);
			System.Collections.Generic.List<float> life = new System.Collections.Generic.List<float>();
			FloatEvent lifeBar = new FloatEvent();
			lifeBar.AddListener(life.Add);
			UIEvents.GameplayEvents.BossLifeChange.AddListener(lifeBar);
			Assert.False(boss.gameObject.activeSelf);
			EnterTrigger(trigger);
			Assert.True(appeared);

			Hitable core = boss.Animator.GetComponentInChildren<Hitable>();
			BossMinionController minion = boss.GetComponentInChildren<BossMinionController>();
			core.TakeHit(300f);
			Assert.True(boss.Animator.GetBool("Damaged") && !boss.Animator.GetBool("Wrecked"));
			minion.GetComponentInChildren<Hitable>().TakeHit(20f);
			Assert.True(minion.GetComponentInChildren<Animator>().GetBool("Dead"));
			core.TakeHit(300f);
			Assert.True(boss.Animator.GetBool("Wrecked") && !boss.Animator.GetBool("Dead"));
			core.TakeHit(400f);
			Assert.True(boss.Animator.GetBool("Dead"));
			Assert.Equal(new[] { 0.7f, 0.4f, 0f }, life);

			boss.gameObject.SendMessage("Die", null);
			Player.Frame();
			Assert.Equal(GameController.GameStatus.BossKilled, m_game.gameStatus);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AnimationEventsSpawnPlayAndSwitchAsTheClipsCallThem()
		{
			StartLevel(GunPrefab<LinearMotionBulletController>());
			GameObject minion = EnemyPrefab();
			AudioClip clip = new AudioClip("Roar", 2f);
			GameObject sparks = Player.BuildPrefab(() => new GameObject("Sparks", typeof(ParticleSystem), typeof(PSActor)));
			ShooterController[] turrets = new ShooterController[1];
			EnemyController boss = SpawnEnemy(new Vector3(10f, 0f, 0f), "Enemy", enemy =>
			{
				ActorAnimationEvents events = enemy.gameObject.AddComponent<ActorAnimationEvents>();
				events.spawnPrefab = minion;
				events.spawnPoint = Add<Transform>("SpawnPoint", enemy.transform);
				events.spawnPoint.localPosition = new Vector3(-2f, 1f, 0f);
				ShooterController turret = Add<ShooterController>("Turret", enemy.transform);
				turret.m_builtInWeapons = new[] { new ShooterController.BuiltInWeaponData { weaponController = Gun<LinearMotionBulletController>(turret.transform) } };
				events.m_shooterControllers = new[] { turret };
				events.m_audioSources = new[] { enemy.gameObject.AddComponent<AudioSource>() };
				events.m_audioSources[0].clip = clip;
			});
			Player.Frame();
			ShooterController shooter = boss.GetComponentInChildren<ShooterController>(true);
			Action<string, object> animationEvent = (name, arg) => boss.gameObject.SendMessage(name, arg);

			animationEvent("SpawnPrefab", 2);
			EnemyController spawned = m_game.DefaultVisualLayer.GetComponentInChildren<EnemyController>();
			Assert.Equal(2, spawned.Path);

			animationEvent("PlaySound", clip);
			AudioSource sound = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == clip && a.GetComponent<SoundActor>() != null);
			Player.Frame();
			Assert.True(sound.isPlaying && sound.clip == clip);
			Assert.Same(SynoRoRoot.AppSettings.m_audioGameplayGroup, sound.outputAudioMixerGroup);
			animationEvent("PlaySoundFromAudioSource", 0);
			Assert.True(boss.GetComponent<AudioSource>().isPlaying);

			animationEvent("PlayParticleSystem", sparks);
			PSActor particles = boss.GetComponentInChildren<PSActor>();
			Assert.Same(particles, boss.GetComponent<ActorAnimationEvents>().LoopedPS);
			Player.Frame();
			animationEvent("StopParticlesLoop", null);
			Assert.True(Player.RunUntil(() => particles == null, 5));

			animationEvent("ChangeBuiltInWeapon", 0);
			Assert.True(shooter.GetComponentInChildren<GunController>() != null);
			animationEvent("DisableShooting", null);
			Assert.False(shooter.m_shootingEnabled);
			animationEvent("Player_IgnoreTargets", null);
			Assert.True(InfluencerShooter.IgnoreTargets);

			m_game.SpotlightEffect.enabled = false;
			animationEvent("EnableSpotlight", null);
			animationEvent("SetSpotlightDarknessIntensity_Immediate", 0.2f);
			Assert.True(m_game.SpotlightEffect.enabled);
			Assert.Equal(0.2f, m_game.SpotlightEffect.m_darknessIntensity);
			animationEvent("SetSpotlightDarknessIntensity_Smooth", 0.8f);
			Player.RunFrames(30);
			Assert.Equal(0.5f, m_game.SpotlightEffect.m_darknessIntensity, 2);
			Player.RunFrames(60);
			Assert.Equal(0.8f, m_game.SpotlightEffect.m_darknessIntensity, 2);
			Assert.True(Player.RunUntil(() => sound == null, 60));
			Assert.Empty(Errors());
		}
	}
}
