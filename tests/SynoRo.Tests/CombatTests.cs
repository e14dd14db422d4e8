// Combat in a level built as its scene and prefabs hold it; the test plays physics (triggers) and animation (events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENVEVEX;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SynoRo.Tests
{
	/// <summary>
	/// Frame counts below are worked at 1/60 s a frame, which fits the four shots 0.25 s apart that
	/// GunShootsAsItsWeaponDefinitionSays counts in 60 frames.
	/// </summary>
	public class CombatTests : GameTest
	{
		const int PlayerBullets = 8, EnemyBullets = 9, VehicleLayer = 10, EnemyLayer = 11;

		GameController m_game;

		/// <summary>
		/// The flag is static and is switched off inside TriggeredEnemiesDieOnceAndDropCoins;
		/// restoring it here keeps a test that stops early from leaving later enemies unable to
		/// take damage.
		/// </summary>
		public override void Dispose()
		{
			UserSettings.m_enemiesTakeDamage = true;
		}

		// Sets a field as the inspector does.
		static void Set(object target, string name, object value)
		{
			// GetField returns null for a field the type lacks, so a misspelt name fails here with
			// a NullReferenceException.
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		static T Add<T>(string name, Component parent = null, int layer = 0) where T : Component
		{
			var go = new GameObject(name);
			go.layer = layer;
			// A null parent leaves the object at the scene root; false places it at its parent's
			// origin instead of keeping its world position.
			go.transform.SetParent(parent?.transform, false);
			return go.AddComponent<T>();
		}

		static T[] All<T>() where T : Object
		{
			return Object.FindObjectsOfType<T>();
		}

		static Vector3 V(float x, float y)
		{
			return new Vector3(x, y);
		}

		// A definition from its config entry (' for "), beside those the config gave.
		static T Define<T>(Dictionary<string, T> definitions, string json) where T : ScriptableObject
		{
			var definition = ScriptableObject.CreateInstance<T>();
			// The quotes are swapped so the JSON can sit in C# strings unescaped;
			// InitializeFromJSon is looked up by name, so T must declare it.
			typeof(T).GetMethod("InitializeFromJSon").Invoke(definition, new object[] { new JSonObject((Hashtable)Json.jsonDecode(json.Replace('\'', '"'))) });
			// Keyed by the name InitializeFromJSon gave the instance; the indexer replaces a
			// definition of that name loaded from config instead of throwing.
			return definitions[definition.name] = definition;
		}

		static void Bullet(string id, string type, string settings)
		{
			// settings follows the defaults, so its keys repeat theirs, as 'Speed':5 or
			// 'MaxRange':3 do; the tests that use it need the later value to win.
			Define(BulletDefinitionManager.Definitions, "{'ID':'" + id + "','BulletType':'" + type + "','MaxRange':20,'DamageDealt':10,'BlockedByShieldsOnly':false,'InitialPauseDuration':0,'EnableExplosion':'Never','ExplosionRadius':0,'ExplosionDamage':0,'Speed':15,'Duration':1,'Gravity':-9.8,'AngularSpeed':0,'Length':20," + settings + "}");
		}

		// The game chosen in the menu, as SynoRoRoot.StartGame sets it up.
		static void Choose(string gameID)
		{
			typeof(SynoRoRoot).GetMethod("SetupGame", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { gameID });
		}

		// Boots with bullet layers, the gameplay camera and a coin in Globals, then loads the level scene.
		void StartLevel(WeaponController influencerWeapon = null, string gameID = "F0001", Action level = null)
		{
			// Player bullets (8) ignore each other, enemy bullets and the vehicle (10); enemy
			// bullets (9) ignore each other and enemies (11).
			foreach (int[] pair in new[] { new[] { 8, 8 }, new[] { 8, 9 }, new[] { 9, 9 }, new[] { 8, 10 }, new[] { 9, 11 } })
			{
				Physics2D.IgnoreLayerCollision(pair[0], pair[1]);
			}
			var camera = Player.BuildPrefab(() => new GameObject("GameplayCamera", typeof(Camera), typeof(FollowCamera), typeof(SpotlightEffect))).GetComponent<FollowCamera>();
			// The stub's Camera.main picks an enabled camera by this tag; standing 10 units back
			// keeps the z = 0 plane in front, where a zero distance would give a zero half-height
			// to divide by.
			camera.gameObject.tag = "MainCamera";
			// From here, with the 60° field of view, the half-height seen at 10 units is 10·tan
			// 30° ≈ 5.77, and on a 1280 by 720 landscape screen the half-width is about 10.3, so x
			// = 10 is on screen and x = 30 is not.
			camera.transform.position = new Vector3(0f, 0f, -10f);
			camera.m_aspectRatioCorrector = Player.BuildPrefab(() => Add<Transform>("Corrector", camera).gameObject).transform;
			var cameraSettings = ScriptableObject.CreateInstance<CameraSettings>();
			cameraSettings.zoomNotches = new[] { new CameraSettings.ZoomNotch { zoom = 1f } };
			Set(camera, "m_settings", cameraSettings);
			Boot(globals: globals =>
			{
				var settings = globals.GetComponent<AppSettings>();
				settings.m_playerBulletsLayer = PlayerBullets;
				settings.m_enemyBulletsLayer = EnemyBullets;
				settings.m_gameplayCameraPrefab = camera;
				settings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { flippedOverMaxDuration = 5f };
				// The sprite is made a child of the coin, so .transform.parent.gameObject gives
				// BuildPrefab the coin itself.
				Set(settings, "m_items", new[] { Player.BuildPrefab(() => Add<SpriteRenderer>("Sprite", Add<CoinController>("Coin")).transform.parent.gameObject) });
			});
			Player.Frame();
			Choose(gameID);
			SynoRoRoot.ScreenOrientationManager.DesiredOrientation = SynoRoScreenOrientation.Landscape;
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = ScriptableObject.CreateInstance<VehicleCustomization>();
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization.m_vehiclePrefab = Player.BuildPrefab(BuildVehicle).GetComponent<VehicleController>();
			// May be null: some tests start unarmed and arm the influencer later through
			// ChangeWeapon.
			SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab = influencerWeapon;
			// m_game and whatever level builds are made when the scene loads below, not at once.
			Player.RegisterScene("Level", () =>
			{
				m_game = Add<GameController>("GameController");
				m_game.m_startingPoint = Add<Transform>("StartingPoint");
				Set(m_game, "m_defaultVisualLayer", Add<VisualLayer>("DefaultVisualLayer"));
				Set(Add<ItemsFactory>("ItemsFactory", m_game), "m_SpriteItems", new Sprite[1]);
				m_game.m_levelMusic = new AudioClip("Music", 1f);
				level?.Invoke();
			});
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Level");
			Player.Frame();
		}

		// The player vehicle: a body with two colliders, and an influencer who shoots enemies.
		static GameObject BuildVehicle()
		{
			// Rigidbody2D is not listed yet is read just below, so one of these components brings
			// it; with gravity off the vehicle does not fall, there being no ground.
			var vehicle = new GameObject("Vehicle", typeof(VehiclePhysics), typeof(VehicleInput), typeof(VehicleDamage), typeof(VehicleAudio), typeof(FluidEffector)).AddComponent<VehicleController>();
			vehicle.gameObject.layer = VehicleLayer;
			vehicle.GetComponent<Rigidbody2D>().gravityScale = 0f;
			vehicle.GetComponent<FluidEffector>().m_submergedParticlesSpawnPoint = vehicle.transform;
			vehicle.m_fuelCapacity = 1000f;
			var body = Add<Hitable>("Body", vehicle, VehicleLayer);
			// Two colliders on one body; FluidPoolSlowsAndHurtsVehicle moves them into and out of
			// the pool one by one.
			body.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
			body.gameObject.AddComponent<CircleCollider2D>();
			var part = vehicle.GetComponent<VehicleDamage>().m_lifeDeterminedByPart = body.gameObject.AddComponent<DamageablePart>();
			// As the part that decides the vehicle's life, its 100 is what one 10-point enemy
			// bullet cuts to 90 and half a second in a 10-per-second pool cuts to 95.
			part.m_life = 100f;
			part.m_radius = 5f;

			var influencer = Add<PassengerController>("Influencer", vehicle, VehicleLayer);
			influencer.gameObject.AddComponent<Rigidbody2D>();
			influencer.m_visualsRoot = Add<Animator>("Visuals", influencer).gameObject;
			influencer.m_aimingJoint = Add<RotatingWeightAnimation>("Shoulder", influencer);
			var shooter = Add<ShooterController>("Aiming", influencer.m_aimingJoint);
			influencer.m_aimingGameObject = shooter.gameObject;
			shooter.gameObject.AddComponent<Animator>();
			// The influencer targets enemies; a Turret keeps the field's default and, as
			// EnemyBulletsPassEnemiesAndHitThePlayer shows, fires at the vehicle.
			shooter.m_targetCategory = ShooterController.TargetCategory.Enemies;
			shooter.m_weaponSpawnPoint = shooter.transform;

			Seat driver = Add<Seat>("DriverSeat", vehicle), seat = Add<Seat>("InfluencerSeat", vehicle);
			Set(driver, "m_seatRole", SeatRole.Driver);
			Set(seat, "m_seatRole", SeatRole.Influencer);
			Set(seat, "m_passenger", influencer);
			Set(vehicle, "m_seats", new[] { driver, seat });
			return vehicle.gameObject;
		}

		// A gun as its prefab holds it: its definitions, muzzle and bullet prefab (linear unless told).
		static GunController Gun(Component parent, string weapon = "Gun", string bullet = "Standard", System.Type type = null)
		{
			var gun = Add<GunController>("Gun", parent);
			gun.m_weaponDefinitionName = weapon;
			gun.m_bulletDefinitionName = bullet;
			gun.m_bulletSpawn = Add<Transform>("Muzzle", gun);
			// type must derive from BulletController, or GetComponent gives null and the next line
			// throws.
			gun.m_bulletPrefab = Player.BuildPrefab(() => new GameObject("Bullet", typeof(Animator), typeof(CircleCollider2D), type ?? typeof(LinearMotionBulletController))).GetComponent<BulletController>();
			gun.m_bulletPrefab.GetComponent<CircleCollider2D>().radius = 0.1f;
			return gun;
		}

		static GunController GunPrefab(string weapon = "Gun", string bullet = "Standard", System.Type type = null)
		{
			return Player.BuildPrefab(() => Gun(null, weapon, bullet, type).gameObject).GetComponent<GunController>();
		}

		static GameObject EnemyPrefab(string health = "Enemy", Action<EnemyController> build = null)
		{
			return Player.BuildPrefab(() =>
			{
				var prefab = new GameObject("Enemy", typeof(Animator)).AddComponent<EnemyController>();
				prefab.m_healthDefinitionName = health;
				Add<Hitable>("Body", prefab, EnemyLayer).gameObject.AddComponent<BoxCollider2D>();
				// build runs before the object is returned, so what it adds is part of the prefab
				// and of each enemy made from it.
				build?.Invoke(prefab);
				return prefab.gameObject;
			});
		}

		// An enemy where its path animation puts it.
		static EnemyController Enemy(Vector3 position, string health = "Enemy", Action<EnemyController> build = null)
		{
			var enemy = Object.Instantiate(EnemyPrefab(health, build)).GetComponent<EnemyController>();
			enemy.transform.position = position;
			return enemy;
		}

		// A turret aiming at the player with built-in guns.
		static ShooterController Turret(EnemyController enemy, int guns)
		{
			var shooter = Add<ShooterController>("Turret", enemy);
			shooter.m_defaultBuiltInWeapon = 0;
			shooter.m_builtInWeapons = Enumerable.Range(0, guns).Select(i => new ShooterController.BuiltInWeaponData { weaponController = Gun(shooter) }).ToArray();
			return shooter;
		}

		// Physics reports a collider entering or leaving a trigger.
		static void Enter(Component trigger, Component other, string message = "OnTriggerEnter2D")
		{
			// GetComponentInChildren searches the object of other before its children, so where an
			// object has two colliders the first one found is sent, whichever was passed.
			trigger.gameObject.SendMessage(message, other.GetComponentInChildren<Collider2D>());
		}

		ShooterController Shooter
		{
			get { return m_game.PlayerVehicleController.Seats[SeatRole.Influencer].Passenger.ShooterController; }
		}

		static bool Is(Component animated, string trigger)
		{
			// GetComponentInChildren checks the object itself first, so for an enemy this reads
			// the root Animator; Hit, Dead and the rest are read as bools.
			return animated.GetComponentInChildren<Animator>().GetBool(trigger);
		}

		static float Angle(BulletController bullet)
		{
			return (float)Math.Atan2(bullet.WorldDirection.y, bullet.WorldDirection.x) * Mathf.Rad2Deg;
		}

		[Fact]
		public void DefinitionsComeFromConfigByLiteWorld()
		{
			Boot();
			var gun = WeaponDefinitionManager.FindDefinition("Gun").m_gun;
			Assert.Equal((5f, BulletsPerShot.OneBullet, 0.5f), (gun.bulletsDispersionAngle, gun.bulletsPerShot, gun.delayBetweenShots));
			var bullet = BulletDefinitionManager.FindDefinition("Standard");
			Assert.Equal((BulletDefinition.Type.LinearMotionBullet, 15f, 10f), (bullet.bulletType, bullet.Speed, bullet.standardBullet.damageDealt));
			Assert.Equal(100f, HealthDefinitionManager.FindDefinition("Enemy").Health);
			Choose("F0001");
			// F0001 leaves names plain; under A0001 the suffix depends on ActiveLevel, and at
			// level 12 the decorated name has no health definition.
			Assert.Equal("Enemy", SynoRoRoot.Loader.DecorateDefinitionName("Enemy"));
			Choose("A0001");
			SynoRoRoot.Loader.ActiveLevel = 0;
			Assert.Equal("Enemy_W5", SynoRoRoot.Loader.DecorateDefinitionName("Enemy"));
			SynoRoRoot.Loader.ActiveLevel = 12;
			Assert.Throws<KeyNotFoundException>(() => HealthDefinitionManager.FindDefinition(SynoRoRoot.Loader.DecorateDefinitionName("Enemy")));
		}

		[Fact]
		public void InfluencerShootsNearestEnemyUntilItDies()
		{
			StartLevel(GunPrefab());
			// far is 12 units away and near is √68 ≈ 8.25, so near is chosen though far entered
			// first.
			EnemyController far = Enemy(V(12, 0)), near = Enemy(V(8, 2));
			float angle = -1f;
			Shooter.AimAngleChangedEvent.AddListener(a => angle = a);
			int kills = 0;
			m_game.EnemyKilled.AddListener(() => kills++);
			Enter(Shooter, far);
			Enter(Shooter, near);
			Player.Frame();
			// The direction to near from the origin is atan2(2, 8) = 14.04°; the aim event reports
			// it 270° further round, as 284.04.
			Assert.Equal(284.04f, angle, 2);
			Assert.Same(near.GetComponentInChildren<Hitable>().gameObject, Shooter.GetComponentInChildren<GunController>().Target);
			Assert.Equal(PlayerBullets, All<BulletController>().Single().gameObject.layer);
			// 100 health at 10 a bullet takes 10 hits, 4.5 s or 270 frames at 0.5 s apart, plus
			// about 0.55 s of flight: well inside 600.
			Assert.True(Player.RunUntil(() => kills == 1, 600));
			Assert.Empty(Errors());
		}

		[Fact]
		public void ShooterTargetsVulnerableTargetsOnScreen()
		{
			StartLevel(GunPrefab());
			var gun = Shooter.GetComponentInChildren<WeaponController>();
			// shielded takes no damage (multiplier 0) and offscreen at x = 30 is past the
			// 10.3-unit half-width seen from the camera's start, so neither makes the gun fire.
			EnemyController shielded = Enemy(V(5, 0)), offscreen = Enemy(V(30, 0)), enemy = Enemy(V(10, 0));
			Shield(shielded);
			var acquired = new List<bool>();
			Shooter.TargetAcquiredEvent.AddListener(acquired.Add);
			Enter(Shooter, shielded);
			Enter(Shooter, offscreen);
			Player.RunFrames(2);
			Assert.False(gun.IsTriggerPulled);
			Enter(Shooter, enemy);
			Player.RunFrames(3);
			Assert.True(gun.IsTriggerPulled);
			// Shooting off keeps the target but releases the trigger; IgnoreTargets then clears
			// the target, and turning it back gives one again.
			Shooter.m_shootingEnabled = false;
			Shooter.IgnoreTargets = true;
			Player.Frame();
			Assert.Null(gun.Target);
			Shooter.IgnoreTargets = false;
			Player.Frame();
			Assert.True(!gun.IsTriggerPulled && gun.Target != null);
			Enter(Shooter, enemy, "OnTriggerExit2D");
			Player.Frame();
			Assert.Null(gun.Target);
			// Acquired, dropped by IgnoreTargets, acquired again, dropped when enemy left the
			// trigger.
			Assert.Equal(new[] { true, false, true, false }, acquired);
		}

		[Fact]
		public void GunShootsAsItsWeaponDefinitionSays()
		{
			Define(WeaponDefinitionManager.Definitions, "{'ID':'Triple','RandomAngle':false,'BulletsDispersionAngle':10,'BulletsPerShot':'ThreeBullets','DelayBetweenShots':0.25}");
			Define(WeaponDefinitionManager.Definitions, "{'ID':'Spread','RandomAngle':true,'BulletsDispersionAngle':20,'BulletsPerShot':'OneBullet','DelayBetweenShots':1}");
			StartLevel(GunPrefab("Triple"));
			int shots = 0;
			Shooter.GetComponentInChildren<WeaponController>().WeaponFiredEvent.AddListener(() => shots++);
			Enter(Shooter, Enemy(V(8, 2)));
			Player.Frame();
			// Aimed at 14.04°, three bullets 10° apart round to 4, 14 and 24.
			Assert.Equal(new[] { 4.0, 14.0, 24.0 }, All<BulletController>().Select(b => Math.Round(Angle(b))).OrderBy(a => a));
			Player.RunFrames(59);
			// Frames 0 to 59 span just under 1 s, holding shots at 0, 0.25, 0.5 and 0.75 s.
			Assert.Equal(4, shots);

			Shooter.m_aimEnabled = false;
			// With aiming off, the one Spread bullet leaves within half the 20° cone around 0°,
			// and a random offset of exactly 0 is not expected.
			Shooter.ChangeWeapon(GunPrefab("Spread"));
			Array.ForEach(All<BulletController>(), b => Object.Destroy(b.gameObject));
			Player.RunFrames(2);
			float angle = Angle(All<BulletController>().Single());
			Assert.True(angle != 0f && Math.Abs(angle) <= 10f);
		}

		[Theory, InlineData(true), InlineData(false)]
		public void OnlyPredictedAimHitsAMovingTarget(bool predict)
		{
			StartLevel();
			Shooter.predictTargetPos = predict;
			Shooter.ChangeWeapon(GunPrefab());
			var enemy = Enemy(V(8, 0));
			// At 15 units/s a bullet needs about 0.53 s for 8 units, while the enemy climbs 4
			// units/s, about 2.1 units, so a shot at where it stands passes under it; only a
			// predicted aim hits within 60 frames.
			Func<bool> moveUntilHit = () =>
			{
				enemy.transform.position += V(0f, 4f * Time.deltaTime);
				return Is(enemy, "Hit");
			};
			Player.RunUntil(moveUntilHit, 5);
			Enter(Shooter, enemy);
			Assert.Equal(predict, Player.RunUntil(moveUntilHit, 60));
		}

		[Fact]
		public void EnemyBulletsPassEnemiesAndHitThePlayer()
		{
			StartLevel();
			// other stands between the turret at x = 10 and the vehicle; enemy bullets (9) ignore
			// enemies (11), so it is passed over and the vehicle drops from 100 to 90.
			EnemyController other = Enemy(V(5, 0)), turret = Enemy(V(10, 0), build: enemy =>
			{
				var shooter = Turret(enemy, 1);
				shooter.m_animator = enemy.GetComponent<Animator>();
				shooter.m_animatorFireParameter = "Fire";
			});
			Assert.True(Player.RunUntil(() => m_game.PlayerVehicleController.VehicleDamage.Health == 90f, 60));
			Assert.True(Is(turret, "Fire") && !Is(other, "Hit"));
		}

		[Fact]
		public void ShootersChangeWeapons()
		{
			// At ActiveLevel 7 the A0001 names carry _W2, as the enemy gun's definition shows, and
			// a decorated name with no definition throws, so the enemy's health, gun and bullet
			// each get one.
			Define(HealthDefinitionManager.Definitions, "{'ID':'Enemy_W2','Health':50}");
			var enemyWeapon = Define(WeaponDefinitionManager.Definitions, "{'ID':'Gun_W2','RandomAngle':false,'BulletsDispersionAngle':0,'BulletsPerShot':'OneBullet','DelayBetweenShots':2}");
			Bullet("Standard_W2", "LinearMotionBullet", "'Speed':5");
			StartLevel(GunPrefab(), "A0001");
			SynoRoRoot.Loader.ActiveLevel = 7;
			var shooter = Enemy(V(10, 0), "Enemy", enemy => Turret(enemy, 2)).GetComponentInChildren<ShooterController>();
			var guns = shooter.GetComponentsInChildren<GunController>(true);
			Player.Frame();
			Assert.Same(WeaponDefinitionManager.FindDefinition("Gun"), Shooter.GetComponentInChildren<WeaponController>().WeaponDefinition);
			Assert.Same(enemyWeapon, guns[0].WeaponDefinition);
			Assert.True(guns[0].gameObject.activeSelf && !guns[1].gameObject.activeSelf);
			shooter.ChangeBuiltInWeapon(1);
			Assert.True(!guns[0].gameObject.activeSelf && guns[1].gameObject.activeSelf);
			Player.Frame();
			Assert.True(guns[1].IsTriggerPulled && guns[1].AimType == AimType.PredictedTargetPosition);
			// An added weapon switches the built-in one off, and a built-in one destroys the added one.
			shooter.m_weaponSpawnPoint = shooter.transform;
			shooter.ChangeWeapon(GunPrefab());
			var added = shooter.GetComponentsInChildren<GunController>().Single();
			Assert.True(added != guns[1] && guns[1] != null && !guns[1].gameObject.activeSelf);
			shooter.ChangeBuiltInWeapon(1);
			Player.Frame();
			// added == null relies on UnityEngine.Object's == treating a destroyed object as null.
			Assert.True(added == null && guns[1].gameObject.activeSelf);

			var first = Shooter.GetComponentInChildren<WeaponController>();
			Shooter.ChangeWeapon(GunPrefab("Gun", "Standard", typeof(HomingBulletController)));
			Player.Frame();
			var second = Shooter.GetComponentInChildren<WeaponController>();
			Assert.True(first == null && second.BulletsLayer == PlayerBullets);
			Shooter.ChangeWeapon(null);
			Player.Frame();
			Assert.True(second == null);
		}

		[Fact]
		public void ShooterSortsManyTargetsAtOneDistance()
		{
			StartLevel(GunPrefab());
			// Seventeen is one past the 16 elements that .NET's introspective sort handles by
			// insertion sort alone, so a List.Sort or Array.Sort of these equal distances takes
			// its partitioning path, where a comparer that is inconsistent on ties can throw.
			for (int i = 0; i < 17; i++)
			{
				Enter(Shooter, Enemy(V(8, 0)));
			}
			Player.Frame();
			Assert.NotNull(Shooter.GetComponentInChildren<GunController>().Target);
			Assert.Empty(Errors());
		}

		// The influencer shoots bullets 'B' at the first enemy (health 15); the others are in the way.
		EnemyController[] Shoot(System.Type controller, string type, string settings, params Vector3[] enemies)
		{
			// Health 15 against the default 10 damage: one plain hit leaves an enemy alive, and
			// two kill it.
			Define(HealthDefinitionManager.Definitions, "{'ID':'Weak','Health':15}");
			Bullet("B", type, settings);
			StartLevel(GunPrefab("Gun", "B", controller));
			var placed = enemies.Select(p => Enemy(p, "Weak")).ToArray();
			Enter(Shooter, placed[0]);
			return placed;
		}

		static void Shield(EnemyController enemy)
		{
			enemy.GetComponentInChildren<Hitable>().m_damageMultiplier = 0f;
		}

		[Fact]
		public void ExplosionsHitWhatTheySee()
		{
			// e0 takes 10 from the hit and 15 from the blast, and e1, about 2.06 from (8, 0),
			// takes 15, each enough for 15 health; e3, 2.5 away, is in range but behind the
			// shielded e2 at 9.5.
			var e = Shoot(typeof(LinearMotionBulletController), "LinearMotionBullet", "'EnableExplosion':'OnHit','ExplosionRadius':3,'ExplosionDamage':15", V(8, 0), V(8.5f, 2), V(9.5f, 0), V(10.5f, 0));
			Shield(e[2]);
			Assert.True(Player.RunUntil(() => Is(e[0], "Dead"), 60));
			Assert.True(Is(e[1], "Dead") && !Is(e[3], "Hit"));
		}

		[Fact]
		public void AlwaysExplodingBulletsExplodeAtTheirRange()
		{
			// Aimed along x at (12, 0), the bullet reaches its 3-unit range near (3, 0) in 0.2 s,
			// about 12 frames, and explodes; e1 at (3, 2), 2 units off and inside 2.5, takes 20
			// and dies.
			var e = Shoot(typeof(LinearMotionBulletController), "LinearMotionBullet", "'MaxRange':3,'EnableExplosion':'Always','ExplosionRadius':2.5,'ExplosionDamage':20", V(12, 0), V(3, 2));
			Assert.True(Player.RunUntil(() => Is(e[1], "Dead"), 30));
			Assert.True(Is(All<BulletController>()[0], "Disappear") && !Is(e[0], "Hit"));
		}

		[Fact]
		public void PiercingBulletsStopAtShields()
		{
			// The bullet passes e0 and e1, leaving each one 10-point hit short of their 15 health,
			// and stops at the shielded e2 just before x = 11.
			var e = Shoot(typeof(LinearMotionBulletController), "LinearMotionBullet", "'BlockedByShieldsOnly':true", V(7, 0), V(9, 0), V(11, 0), V(13, 0));
			Shield(e[2]);
			BulletController bullet = null;
			Assert.True(Player.RunUntil(() => (bullet = All<BulletController>().FirstOrDefault()) != null && Is(bullet, "Hit"), 60));
			Assert.True(Is(e[0], "Hit") && Is(e[1], "Hit") && !Is(e[0], "Dead") && !Is(e[1], "Dead") && !Is(e[3], "Hit"));
			Assert.InRange(bullet.transform.position.x, 10f, 10.5f);
		}

		[Fact]
		public void ParabolicBulletsArcOntoTarget()
		{
			var e = Shoot(typeof(ParabolicMotionBulletController), "ParabollicMotionBullet", "'Duration':1", V(8, 0));
			float top = 0f;
			// The 1 s Duration is about 60 frames, so there is no hit by frame 50 but one by frame
			// 70; leaving and landing at height 0 under -9.8 in 1 s, the bullet rises at 4.9
			// units/s and peaks at 4.9²/19.6 ≈ 1.23.
			Assert.False(Player.RunUntil(() => { Array.ForEach(All<BulletController>(), b => top = Math.Max(top, b.transform.position.y)); return Is(e[0], "Hit"); }, 50));
			Assert.True(Player.RunUntil(() => Is(e[0], "Hit"), 20));
			Assert.InRange(top, 1f, 1.5f);
		}

		[Fact]
		public void HomingBulletsTurnToTarget()
		{
			var e = Shoot(typeof(HomingBulletController), "HomingBullet", "'AngularSpeed':720", V(3, 4));
			// (3, 4) lies at 53.13°; with aiming off the new gun fires along 0°, and at 720°/s,
			// 12° a frame, the bullet can turn onto it in about five frames.
			Shooter.m_aimEnabled = false;
			Shooter.ChangeWeapon(GunPrefab("Gun", "B", typeof(HomingBulletController)));
			Assert.True(Player.RunUntil(() => Is(e[0], "Hit"), 60));
		}

		[Fact]
		public void LaserHitsAlongBeamUpToShield()
		{
			// 20 damage kills e0 and e1 along the beam; the shielded e2 at 12 stops it, so e3 is
			// untouched.
			var e = Shoot(typeof(LaserBeamController), "LaserBeam", "'DamageDealt':20", V(8, 0), V(10, 0), V(12, 0), V(14, 0));
			Shield(e[2]);
			var prefab = (LaserBeamController)Shooter.GetComponentInChildren<GunController>().m_bulletPrefab;
			prefab.m_beamSpriteRenderer = Player.BuildPrefab(() => Add<SpriteRenderer>("Beam", prefab).gameObject).GetComponent<SpriteRenderer>();
			// 200 by 10 pixels at the default 100 per unit make a 2 by 0.1 sprite, and pivot zero
			// puts its bounds from x = 0 to 2, growing from the beam's origin.
			prefab.m_beamSpriteRenderer.sprite = Sprite.Create(new Texture2D(200, 10), new Rect(0f, 0f, 200f, 10f), Vector2.zero);
			Player.RunFrames(2);
			var beam = All<LaserBeamController>()[0];
			Assert.True(Is(beam, "Hit") && Is(e[0], "Dead") && Is(e[1], "Dead") && !Is(e[3], "Hit"));
			// An 11.4-unit beam over a 2-unit sprite is an x scale of 5.7.
			Assert.Equal(11.4f / 2f, beam.m_beamSpriteRenderer.transform.localScale.x, 2);
		}

		// An action trigger of the level scene; the player vehicle enters it.
		static ActionTriggerController Trigger(Action<ActionTriggerController> build)
		{
			var trigger = Add<ActionTriggerController>("Trigger");
			build(trigger);
			return trigger;
		}

		[Fact]
		public void TriggeredEnemiesDieOnceAndDropCoins()
		{
			ActionTriggerController trigger = null;
			StartLevel(level: () => trigger = Trigger(t =>
			{
				var spawn = new ActionTriggerController.EnemiesSpawnSettings { prefab = EnemyPrefab() };
				t.m_prefabsToInstantiate = new[] { spawn, spawn };
				t.m_itemsSettings = ScriptableObject.CreateInstance<DroppableItemsSettings>();
				t.m_itemsSettings.itemsSettings = new[] { 1, 0 };
			}));
			int appeared = 0, kills = 0;
			m_game.EnemyAppeared.AddListener(n => appeared = n);
			m_game.EnemyKilled.AddListener(() => kills++);
			long killed = PersistentData.EnemiesKilled;
			Enter(trigger, m_game.PlayerVehicleController);
			Player.Frame();
			Assert.Equal(2, appeared);
			var enemies = m_game.Enemies.ToArray();
			var body = enemies[0].GetComponentInChildren<Hitable>();
			UserSettings.m_enemiesTakeDamage = false;
			// With the flag off, 1000 damage still plays Hit but does not kill.
			body.TakeHit(1000f);
			Assert.True(Is(enemies[0], "Hit") && !Is(enemies[0], "Dead"));
			UserSettings.m_enemiesTakeDamage = true;
			body.TakeHit(100f);
			// 100 and then 40 exceed the 100-point Enemy health; the death counts once in kills
			// and once in EnemiesKilled.
			body.TakeHit(40f);
			Assert.True(Is(enemies[0], "Dead") && kills == 1 && PersistentData.EnemiesKilled == killed + 1);

			// Die reaches the already dead enemy a second time; afterwards no enemy is left and
			// the camera holds exactly one coin.
			Array.ForEach(enemies, enemy => enemy.gameObject.SendMessage("Die", null));
			Player.Frame();
			Assert.Empty(m_game.Enemies);
			Assert.Single(m_game.Camera.GetComponentsInChildren<CoinController>());
			Assert.Empty(Errors());
		}

		[Fact]
		public void BossReportsLifeAndEndsLevel()
		{
			Define(HealthDefinitionManager.Definitions, "{'ID':'Weak','Health':15}");
			ActionTriggerController trigger = null;
			StartLevel(level: () =>
			{
				SynoRoRoot.LevelSettings.settings.m_bossPrefab = Player.BuildPrefab(() =>
				{
					var prefab = Add<BossController>("Boss");
					// Boss health comes from config; life of 0.7 after 300 damage, 0.4 after 600
					// and 0 after 1000 fits 1000 health.
					prefab.m_healthDefinitionName = "Boss";
					// The parameter names come from the float's string form, Below0.75 and
					// Below0.5.
					prefab.m_damageLevelTransitions = new[] { 0.75f, 0.5f }.Select(h => new BossController.DamageLevelTransition { healthPercentage = h, animationParameter = "Below" + h }).ToArray();
					Add<Hitable>("Core", Add<Animator>("Body", prefab), EnemyLayer);
					var minion = Add<BossMinionController>("Minion", prefab);
					minion.m_healthDefinitionName = "Weak";
					Add<Hitable>("Core", Add<Animator>("Body", minion), EnemyLayer);
					return prefab.gameObject;
				});
				trigger = Trigger(t => t.m_spawnLevelBoss = true);
			});
			var boss = m_game.BossController;
			bool appeared = false;
			m_game.BossAppeared.AddListener(() => appeared = true);
			var life = new List<float>();
			var lifeBar = new FloatEvent();
			lifeBar.AddListener(life.Add);
			UIEvents.GameplayEvents.BossLifeChange.AddListener(lifeBar);
			Enter(trigger, m_game.PlayerVehicleController);
			Player.Frame();
			Assert.True(appeared);

			var core = boss.Animator.GetComponentInChildren<Hitable>();
			var minion = boss.GetComponentInChildren<BossMinionController>();
			core.TakeHit(300f);
			Assert.True(Is(boss.Animator, "Below0.75") && !Is(boss.Animator, "Below0.5"));
			minion.GetComponentInChildren<Hitable>().TakeHit(20f);
			// The minion's 20 damage kills its 15 health and adds nothing to the boss life list.
			Assert.True(Is(minion, "Dead"));
			core.TakeHit(300f);
			Assert.True(Is(boss.Animator, "Below0.5") && !Is(boss.Animator, "Dead"));
			core.TakeHit(400f);
			Assert.True(Is(boss.Animator, "Dead"));
			Assert.Equal(new[] { 0.7f, 0.4f, 0f }, life);
			boss.gameObject.SendMessage("Die", null);
			Player.Frame();
			Assert.Equal(GameController.GameStatus.BossKilled, m_game.gameStatus);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AnimationEventsSpawnPlayAndSwitch()
		{
			StartLevel(GunPrefab());
			GameObject minion = EnemyPrefab(), sparks = Player.BuildPrefab(() => new GameObject("Sparks", typeof(PSActor)));
			var clip = new AudioClip("Roar", 2f);
			var boss = Enemy(V(10, 0), "Enemy", enemy =>
			{
				var events = enemy.gameObject.AddComponent<ActorAnimationEvents>();
				events.spawnPrefab = minion;
				events.m_shooterControllers = new[] { Turret(enemy, 1) };
				events.m_audioSources = new[] { enemy.gameObject.AddComponent<AudioSource>() };
				events.m_audioSources[0].clip = clip;
			});
			Player.Frame();
			var spotlight = m_game.SpotlightEffect;
			// Animation events reach ActorAnimationEvents as messages on the boss, so SendMessage
			// stands in for the animator.
			Action<string, object> animationEvent = (name, arg) => boss.gameObject.SendMessage(name, arg);

			animationEvent("SpawnPrefab", 2);
			Assert.Equal(2, m_game.DefaultVisualLayer.GetComponentInChildren<EnemyController>().Path);
			animationEvent("PlaySound", clip);
			var sound = All<SoundActor>().Select(a => a.GetComponent<AudioSource>()).Single(a => a.clip == clip);
			Player.Frame();
			Assert.True(sound.isPlaying && sound.outputAudioMixerGroup == SynoRoRoot.AppSettings.m_audioGameplayGroup);
			animationEvent("PlaySoundFromAudioSource", 0);
			Assert.True(boss.GetComponent<AudioSource>().isPlaying);
			animationEvent("PlayParticleSystem", sparks);
			var particles = boss.GetComponentInChildren<PSActor>();
			Assert.Same(particles, boss.GetComponent<ActorAnimationEvents>().LoopedPS);
			Player.Frame();
			animationEvent("StopParticlesLoop", null);
			Assert.True(Player.RunUntil(() => particles == null, 5));

			// -1 leaves no built-in gun active, and GetComponentInChildren skips inactive objects.
			animationEvent("ChangeBuiltInWeapon", -1);
			animationEvent("DisableShooting", null);
			animationEvent("Player_IgnoreTargets", null);
			var turret = boss.GetComponentInChildren<ShooterController>();
			Assert.True(turret.GetComponentInChildren<GunController>() == null && !turret.m_shootingEnabled && Shooter.IgnoreTargets);
			spotlight.enabled = false;
			animationEvent("EnableSpotlight", null);
			animationEvent("SetSpotlightDarknessIntensity_Immediate", 0.2f);
			Assert.True(spotlight.enabled && spotlight.m_darknessIntensity == 0.2f);
			animationEvent("SetSpotlightDarknessIntensity_Smooth", 0.8f);
			Player.RunFrames(30);
			// From 0.2 to 0.8, a value of 0.5 after 30 frames and 0.8 after 90 fits a linear
			// change over 1 s.
			Assert.Equal(0.5f, spotlight.m_darknessIntensity, 2);
			Player.RunFrames(60);
			Assert.Equal(0.8f, spotlight.m_darknessIntensity, 2);
			// The 2 s clip, 120 frames, started at most 97 frames earlier, so it ends inside the
			// 60 frames allowed.
			Assert.True(Player.RunUntil(() => sound == null, 60));
			var music = m_game.GetComponentInChildren<SoundActor>().GetComponent<AudioSource>();
			Assert.True(music.isPlaying && music.loop && music.outputAudioMixerGroup == SynoRoRoot.AppSettings.m_audioMusicGroup);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AimFollowsAngleWithinLimits()
		{
			var shooter = Player.BuildPrefab(() => Add<ShooterController>("Shooter").gameObject).GetComponent<ShooterController>();
			var barrel = Object.Instantiate(Player.BuildPrefab(() =>
			{
				var prefab = Add<AimAnimator>("Barrel");
				prefab.m_shooterController = shooter;
				prefab.m_angleOffset = prefab.m_minAngleLimit = 10f;
				prefab.m_maxAngleLimit = 170f;
				prefab.m_enableAngleLimits = prefab.m_resetOrientationWhenNoTarget = true;
				return prefab.gameObject;
			})).transform;
			Player.Frame();
			// 90 + 10 is 100, inside the limits; 210 is held at 170; 310 is expected at 10, the
			// lower limit, which is nearer going round through 360.
			foreach (float[] aim in new[] { new[] { 90f, 100f }, new[] { 200f, 170f }, new[] { 300f, 10f } })
			{
				shooter.AimAngleChangedEvent.Invoke(aim[0]);
				Assert.Equal(aim[1], barrel.localEulerAngles.z, 1);
			}
			shooter.TargetAcquiredEvent.Invoke(false);
			Assert.Equal(0f, barrel.localEulerAngles.z);

			var arm = Add<Animator>("Arm");
			arm.SetFloat("Aim", 90f);
			var pose = ScriptableObject.CreateInstance<AimingAnimation>();
			pose.OnStateEnter(arm, default(AnimatorStateInfo), 0);
			pose.OnStateUpdate(arm, default(AnimatorStateInfo), 0);
			// An Aim of 90 becomes normalized time 90 / 360 = 0.25.
			Assert.Equal(0.25f, arm.GetCurrentAnimatorStateInfo(0).normalizedTime);
		}

		[Fact]
		public void FluidPoolSlowsAndHurtsVehicle()
		{
			FluidPool pool = null;
			StartLevel(level: () =>
			{
				pool = Add<FluidPool>("Pool");
				pool.m_drag = 5f;
				pool.m_angularDrag = 2f;
				pool.m_damagePerSecond = 10f;
				pool.m_particlesWhenSubmerged = Player.BuildPrefab(() => new GameObject("Bubbles", typeof(ParticleSystem))).GetComponent<ParticleSystem>();
				Add<AudioSource>("Splash", pool).clip = new AudioClip("Splash", 1f);
			});
			var vehicle = m_game.PlayerVehicleController;
			var body = vehicle.GetComponent<Rigidbody2D>();
			var colliders = vehicle.GetComponentsInChildren<Collider2D>();
			Array.ForEach(colliders, c => Enter(pool, c));
			Assert.True(body.drag == 5f && body.angularDrag == 2f && pool.GetComponentInChildren<AudioSource>().isPlaying);
			Assert.Single(vehicle.GetComponentsInChildren<ParticleSystem>());
			Player.RunFrames(30);
			// 30 frames is 0.5 s at 10 per second: 5 off 100 leaves 95.
			Assert.Equal(95f, vehicle.VehicleDamage.Health, 2);
			Enter(pool, colliders[0], "OnTriggerExit2D");
			// One collider still inside keeps the pool's drag.
			Assert.Equal(5f, body.drag);
			Enter(pool, colliders[1], "OnTriggerExit2D");
			Player.Frame();
			// The last collider out restores drag 0 and angular drag 0.05, the Rigidbody2D
			// defaults.
			Assert.True(body.drag == 0f && body.angularDrag == 0.05f);
			Assert.Empty(vehicle.GetComponentsInChildren<ParticleSystem>());
		}

		[Fact]
		public void ParticleActorsLastWhileParticlesLive()
		{
			Boot();
			var burst = Player.BuildPrefab(() => new GameObject("Burst", typeof(PSActor))).GetComponent<ParticleSystem>();
			burst.loop = false;
			burst.duration = 1f;
			burst.startLifetime = 0.5f;
			burst.particleCount = 3;
			burst = Object.Instantiate(burst);
			Player.RunFrames(150);
			// 150 frames, 2.5 s, is past both duration and lifetime, yet the actor lives while
			// particleCount is above 0.
			Assert.True(burst != null);
			burst.particleCount = 0;
			Assert.True(Player.RunUntil(() => burst == null, 61));
		}

		[Fact]
		public void OrdersInLayerDoNotOverlap()
		{
			var layer = Add<VisualLayer>("Layer");
			Set(layer, "m_orderInLayerBegin", 100);
			Set(layer, "m_orderInLayerEnd", 104);
			Func<int[]> place = () =>
			{
				var go = Add<Transform>("Sprites", layer).gameObject;
				SpriteRenderer[] sprites = { Add<SpriteRenderer>("A", go.transform), Add<SpriteRenderer>("B", go.transform) };
				sprites[1].sortingOrder = 1;
				sprites[0].gameObject.SetActive(false);
				go.AddComponent<DynamicOrderInLayer>();
				Player.Frame();
				return sprites.Select(r => r.sortingOrder).ToArray();
			};
			// Each object takes one order per renderer, the inactive A included, with B kept above
			// A: 100 and 101, then 102 and 103; the third would need 104 and 105, beyond the range
			// ending at 104, so it starts again at 100.
			Assert.Equal(new[] { 100, 101 }, place());
			Assert.Equal(new[] { 102, 103 }, place());
			Assert.Equal(new[] { 100, 101 }, place());
			var bullet = Player.BuildPrefab(() =>
			{
				var prefab = Add<AutoOrderInLayer>("Bullet");
				Set(prefab, "section", 2);
				Add<SpriteRenderer>("A", prefab);
				Add<SpriteRenderer>("B", prefab).sortingOrder = 1;
				return prefab.gameObject;
			});
			var first = Object.Instantiate(bullet).GetComponentsInChildren<SpriteRenderer>().Select(r => r.sortingOrder).ToArray();
			int second = Object.Instantiate(bullet).GetComponentInChildren<SpriteRenderer>().sortingOrder;
			// Section 2 hands out orders from 3000 to 9998; a bullet's two renderers take
			// consecutive ones and the next bullet follows on.
			Assert.InRange(first[0], 3000, 9998);
			Assert.Equal(new[] { first[0] + 1, first[0] + 2 }, new[] { first[1], second });
		}
	}
}
