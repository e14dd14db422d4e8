// The vehicle: a level whose game controller spawns the vehicle prefab, built as the asset holds it.
using System;
using System.Collections.Generic;
using System.Reflection;
using FENVEVEX;
using FENVEVEX.ParticlePhysics;
using SynoRo.Example;
using SynoRo.Gui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SynoRo.VehicleController;

namespace SynoRo.Tests
{
	/// <summary>
	/// Each fact builds a fresh level with Level, then drives it through Player frames, fixed steps
	/// and collision or trigger messages sent by hand rather than real physics contacts; the fields
	/// below are filled from the spawned vehicle, and Dispose checks the log once the fact ends.
	/// </summary>
	public class VehicleTests : GameTest
	{
		/// <summary>
		/// Instance and non-public only, so Set reaches private serialized fields; a public, static
		/// or misspelled field makes GetField return null and SetValue throw.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
		/// <summary>
		/// Fixed step of 0.02 s, 50 steps a second; Steps counts in it, the per-step arithmetic
		/// multiplies by it, and BuildCar uses it as the throttle ramp time so full throttle is
		/// reached after one step.
		/// </summary>
		const float Step = 0.02f;

		/// <summary>
		/// Taken from the vehicle the game controller spawned in Level, not from the prefab
		/// BuildCar returns; they stay null in any fact that skips Level.
		/// </summary>
		VehicleController m_car;
		VehiclePhysics m_vp;
		WheelController m_front, m_rear;
		Collider2D m_ground;
		AudioSource m_sfx;
		/// <summary>
		/// Labels in firing order from Listen and from inline handlers, so a fact can compare a
		/// whole sequence with one Assert.Equal.
		/// </summary>
		readonly List<string> m_events = new List<string>();

		public override void Dispose()
		{
			// xUnit disposes the class after every fact, so any error reported by Errors() fails
			// that fact even when all of its assertions passed.
			Assert.Empty(Errors());
		}

		static void Set(object target, string field, object value)
		{
			// Looks the field up on the runtime type of target, so a field declared private on a
			// base class is not found.
			target.GetType().GetField(field, Any).SetValue(target, value);
		}

		static GameObject Child(GameObject parent, string name, float x, float y, params System.Type[] types)
		{
			GameObject go = new GameObject(name, types);
			// worldPositionStays false, so the localPosition set next is relative to the parent
			// and not disturbed by the parent's own transform.
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(x, y, 0f);
			return go;
		}

		static Vector2 V(float x, float y)
		{
			return new Vector2(x, y);
		}

		static Sprite Picture(int width)
		{
			// Unity's default 100 pixels per unit makes this sprite width / 100 units wide and 1
			// unit high; Picture(200) gives the 2 × 1 bounds the skin fact checks.
			return Sprite.Create(new Texture2D(width, 100), new Rect(0, 0, width, 100), V(0.5f, 0.5f));
		}

		static VehiclePhysics.WheelSetup[] Wheel(GameObject car, string name, float x, int joint)
		{
			// The CircleCollider2D keeps its default 0.5 radius, the wheel radius behind every m/s
			// to deg/s conversion below, and its default mass 1 gives a disc inertia of 0.5 × 1 ×
			// 0.5² = 0.125.
			GameObject go = Child(car, name, x, -0.6f, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(WheelController));
			// Zero drag keeps measured spins equal to the applied torque alone.
			go.GetComponent<Rigidbody2D>().angularDrag = 0f;
			// joint picks which of the car's two WheelJoint2D components holds this wheel: 0 for
			// the front, 1 for the rear, in the order they were added.
			car.GetComponents<WheelJoint2D>()[joint].connectedBody = go.GetComponent<Rigidbody2D>();
			// A one-element array, so FrontWheels[0] and RearWheels[0] in Level are the only
			// wheels.
			return new[] { new VehiclePhysics.WheelSetup { wheelController = go.GetComponent<WheelController>() } };
		}

		static DamageablePart Part(GameObject go, float life, float radius)
		{
			// Assumes go already carries a DamageablePart; otherwise part is null and the next
			// line throws.
			DamageablePart part = go.GetComponent<DamageablePart>();
			part.m_life = life;
			part.m_radius = radius;
			return part;
		}

		static ParticleSystem Particles(string name)
		{
			// Returns the particle system of a prefab; the clones seen later are named name plus
			// "(Clone)", which the damage fact checks as "Smoke(Clone)" and "Fire(Clone)".
			return Player.BuildPrefab(() => new GameObject(name, typeof(ParticleSystem))).GetComponent<ParticleSystem>();
		}

		// The vehicle prefab: body and parts, wheels on joints, seats, points of interest, audio.
		static GameObject BuildCar()
		{
			GameObject car = new GameObject("Car", typeof(Rigidbody2D), typeof(WheelJoint2D), typeof(WheelJoint2D), typeof(AudioSource),
				typeof(VehiclePhysics), typeof(VehicleInput), typeof(VehicleController), typeof(VehicleDamage), typeof(VehicleAudio));
			// Mass 10 on the root and no angular drag, so the tilt and flip facts measure only
			// applied torque.
			car.GetComponent<Rigidbody2D>().mass = 10f;
			car.GetComponent<Rigidbody2D>().angularDrag = 0f;
			GameObject body = Child(car, "Body", 0, 0, typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(DamageablePart), typeof(Hitable));
			body.GetComponent<BoxCollider2D>().size = V(3f, 1f);
			body.GetComponent<SpriteRenderer>().sprite = Picture(100);
			// Life 100 makes the vehicle's health read directly as the body's life, e.g. 100 −
			// 15.625 = 84.375 in the impact fact.
			DamageablePart main = Part(body, 100f, 4f);
			// Kept attached when destroyed, unlike the bumper, which the impact fact sees leave
			// the hierarchy.
			main.m_detachWhenDestroyed = false;
			// Halves hits taken through Hitable: TakeHit(50) lowers health by 25, from 95.625 to
			// 70.625.
			body.GetComponent<Hitable>().m_damageMultiplier = 0.5f;
			// The bumper sits 2 m ahead with life 10 and radius 1; with its own Rigidbody2D it can
			// fly off at the vehicle's speed once broken.
			Part(Child(car, "Bumper", 2f, 0, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(DamageablePart)), 10f, 1f);

			VehiclePhysics vp = car.GetComponent<VehiclePhysics>();
			vp.m_frontWheelSetups = Wheel(car, "FrontWheel", 1.2f, 0);
			vp.m_rearWheelSetups = Wheel(car, "RearWheel", -1.2f, 1);
			vp.m_maxSpeed = 20f;
			// Negative torque spins the wheels clockwise, which the facts treat as forward.
			vp.m_engineTorque = -100f;
			vp.m_engineTorqueFactorInReverse = 0.5f;
			vp.m_forwardPowerEfficiencyOverSpeed = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(40f, 1f));
			// 0.3 of the drive torque goes to the front wheel and 0.7 to the rear, the factors the
			// throttle and brake facts multiply by.
			vp.m_powerDistribution = 0.3f;
			vp.m_handbrakeTorque = 40f;
			// Ramp time of one step, so the torque is at full strength from the second step of
			// holding the throttle.
			vp.m_progressiveAccelerationTime = Step;
			vp.m_turboAcceleration = 10f;
			// Only torque, maxAngularSpeed and the mid-air behaviour are asserted: 50 torque
			// capped at 90 deg/s in the brake fact.
			vp.m_tiltControlSettings = new VehiclePhysics.TiltControl { torque = 50f, torqueWhenBothWheelsGrounded = 5f, maxAngularSpeed = 90f, activationDelay = 0.1f };
			// 0.5 s is 25 steps; the landing fact waits 30 steps so the jump counts.
			vp.m_goodLandingDetection.minRequiredMidAirTime = 0.5f;
			vp.m_goodLandingDetection.downVelocityFactor = -2f;
			vp.m_goodLandingDetection.comboLevels = new[] { new VehiclePhysics.GoodLandingDetection.ComboLevel { boost = 10f, haloParticles = Particles("Halo") } };
			vp.m_skiddingEffects = new VehiclePhysics.SkiddingEffects { m_minRelativeSpeed = 1f, m_maxRelativeSpeed = 11f, particles = Particles("Skid") };
			GameObject turbo = Player.BuildPrefab(() => new GameObject("TurboFx", typeof(ParticleSystem), typeof(PSActor)));
			turbo.GetComponent<PSActor>().point = PointOfInterest.Back;
			// The turbo effect is placed at PointOfInterest.Back, where the turbo fact later finds
			// it.
			vp.m_turboParticles = turbo.GetComponent<PSActor>();

			// The driver is nested under DriverSeat, so driver.transform.parent is that seat
			// below.
			GameObject driver = Child(Child(car, "DriverSeat", 0, 0.8f, typeof(Seat)), "Driver", 0, 0, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(PassengerController));
			PassengerController passenger = driver.GetComponent<PassengerController>();
			passenger.m_visualsRoot = Child(driver, "Visuals", 0, 0, typeof(Animator));
			// An upward impulse of 5 on ejection; the wreck fact expects the thrown driver at the
			// vehicle's 4 m/s plus this 5 upward.
			passenger.m_ejection = new PassengerController.Ejection { impulse = V(0f, 5f) };
			// Seat.m_passenger is private, hence Set; the gunner seat gets no passenger, only the
			// Influencer role.
			Set(driver.transform.parent.GetComponent<Seat>(), "m_passenger", passenger);
			Seat gunner = Child(car, "GunnerSeat", -0.5f, 0.8f, typeof(Seat)).GetComponent<Seat>();
			Set(gunner, "m_seatRole", SeatRole.Influencer);

			VehicleController vc = car.GetComponent<VehicleController>();
			Set(vc, "m_seats", new[] { driver.transform.parent.GetComponent<Seat>(), gunner });
			// Four points of interest, read by damage (index 1, Center) and by GetPointOfInterest
			// in the facts; Front at x 1.5 is where the skin fact adds its 0.5 offset.
			vc.m_pointsOfInterest = new[] { Child(car, "Front", 1.5f, 0).transform, Child(car, "Center", 0, 0).transform, Child(car, "Back", -1.5f, 0).transform, Child(car, "Landing", 0, 1f).transform };
			vc.m_fenderObject = body;
			// A separate material so the wreck fact can check, by reference, that the fender's
			// collider switches to it.
			vc.m_wreckedFenderMaterial = new PhysicsMaterial2D();

			VehicleDamage damage = car.GetComponent<VehicleDamage>();
			damage.m_vehicle = vc;
			damage.m_lifeDeterminedByPart = main;
			damage.m_damageParticlesSpawnPoint = vc.m_pointsOfInterest[1];
			// Levels at 75% and 25% of health: 70.625 shows Smoke, and 20.625 after the next
			// counted hit shows Fire.
			damage.m_damageLevels = new[] { new VehicleDamage.DamageLevel { damagePercentage = 0.75f, particles = Particles("Smoke") }, new VehicleDamage.DamageLevel { damagePercentage = 0.25f, particles = Particles("Fire") } };

			VehicleAudio audio = car.GetComponent<VehicleAudio>();
			// The root's own AudioSource is the engine, whose pitch the audio fact reads.
			audio.m_engine.audioSource = car.GetComponent<AudioSource>();
			audio.m_turbo.audioSource = Child(car, "TurboAudio", 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
			audio.m_turbo.audioSource.clip = new AudioClip("turbo", 3f);
			audio.m_oneShotAudioSource = Child(car, "Sfx", 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
			// One 0.5 s clip serves for turbo end, good landing, hit and destruction; the facts
			// only check that the one-shot source is playing.
			audio.m_turbo.turboEndSound = audio.m_goodLandingAudio = audio.m_vehicleHitAudio = audio.m_vehicleDestroyedAudio = new AudioClip("sfx", 0.5f);
			return car;
		}

		// Boots, gives the level settings the vehicle, and builds the level scene whose game controller
		// spawns it.
		void Level(Vector2 gravity, Action<VehicleCustomization> edit = null)
		{
			// Setup order matters: customization and app settings are in place before the
			// GameController is created and the single frame at the end spawns the vehicle.
			Boot();
			// GameID is a static property, so null is passed as the target.
			typeof(SynoRoRoot).GetProperty("GameID").SetValue(null, "F0001");
			// Clears the static m_uniqueInstance left from an earlier fact before this level's
			// GameController is created.
			SetStatic(typeof(GameController), "m_uniqueInstance", null);
			VehicleCustomization custom = ScriptableObject.CreateInstance<VehicleCustomization>();
			custom.m_vehiclePrefab = Player.BuildPrefab(BuildCar).GetComponent<VehicleController>();
			// The edit callback runs after the prefab is built but before the customization is
			// handed to the level, so it can change both the prefab and the overrides.
			edit?.Invoke(custom);
			SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = custom;
			// Out-of-fuel and flipped-over limits of 3 s; the facts themselves run shorter than
			// that.
			SynoRoRoot.AppSettings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 3f, flippedOverMaxDuration = 3f };
			SynoRoRoot.AppSettings.m_gameplayCameraPrefab = Player.BuildPrefab(() =>
			{
				GameObject cam = new GameObject("Camera", typeof(Camera), typeof(FollowCamera));
				// z −10 keeps the camera behind the 2D scene.
				cam.transform.position = new Vector3(0f, 0f, -10f);
				FollowCamera follow = cam.GetComponent<FollowCamera>();
				follow.m_aspectRatioCorrector = Child(cam, "Corrector", 0, 0).transform;
				Set(follow, "m_settings", ScriptableObject.CreateInstance<CameraSettings>());
				return cam;
			}).GetComponent<FollowCamera>();
			// A default box collider whose only role is to be the other collider in the
			// Collision2D messages built by Touch.
			m_ground = new GameObject("Ground", typeof(BoxCollider2D)).GetComponent<Collider2D>();
			// Layer 9 is named "Debris"; the wreck fact expects the rear wheel moved onto layer 9.
			Player.SetLayerName(9, "Debris");
			GameController gc = new GameObject("GameController").AddComponent<GameController>();
			gc.m_gravity = gravity;
			gc.m_startingPoint = new GameObject("Start").transform;
			// The vehicle spawns at (0, 2), the origin behind the positions asserted later, such
			// as (2, 2) for the skinned front point.
			gc.m_startingPoint.position = new Vector3(0f, 2f, 0f);
			// One frame for the controller to spawn the vehicle and camera before the handles
			// below are read from it.
			Player.Frame();
			m_car = gc.PlayerVehicleController;
			m_vp = m_car.VehiclePhysics;
			m_front = m_vp.FrontWheels[0].wheelController;
			m_rear = m_vp.RearWheels[0].wheelController;
			m_sfx = m_car.VehicleAudio.m_oneShotAudioSource;
		}

		// Runs frames until n more fixed steps have passed.
		static void Steps(int n)
		{
			// The step index is Time.time / Step floored, with 1e-3 added so 0.06 read as
			// 0.0599999 still counts as step 3; from t = 0.1, Steps(2) runs frames until the index
			// reaches 7, i.e. t ≥ 0.14.
			for (double end = Math.Floor(Time.time / Step + 1e-3) + n; Math.Floor(Time.time / Step + 1e-3) < end;)
			{
				Player.Frame();
			}
		}

		// What the physics engine sends when a collider of this object meets ground at a point.
		void Touch(Component c, bool enter = true, float x = 0f, float y = 0f)
		{
			// SendMessage calls the handler on every component of that GameObject; the collision
			// names m_ground as the other collider and the normal points up.
			c.gameObject.SendMessage(enter ? "OnCollisionEnter2D" : "OnCollisionExit2D", new Collision2D(m_ground, Vector2.zero, new ContactPoint2D(V(x, y), V(0f, 1f))));
		}

		void Wheels(bool enter)
		{
			Touch(m_front, enter);
			Touch(m_rear, enter);
		}

		static void Near(Vector2 expected, Vector2 actual)
		{
			// Compares by distance with a 1e-3 tolerance; the message prints the actual value.
			Assert.True((expected - actual).magnitude < 1e-3f, actual.x + ", " + actual.y);
		}

		void Listen(UnityEngine.Events.UnityEvent<int> ev, string name)
		{
			// Appends name and the value, so "back2" means the event carried 2.
			ev.AddListener(v => m_events.Add(name + v));
		}

		[Fact]
		public void ThrottleDrivesTheGroundedWheelsOnceAStepUpToTheirSpeedLimit()
		{
			Level(Vector2.zero);
			// A front contact at (1.2, 1.4) is the point where the skid particles are expected
			// below.
			Touch(m_front, true, 1.2f, 1.4f);
			Touch(m_rear);
			Player.SetButton("Accelerate", true);
			// The frame hands the throttle to the physics before any step is counted.
			Player.Frame();
			Steps(2);

			// The ramp is 1 after a step; the next gives 30% of -100 to the front, 70% to the rear.
			float perStep = -100f / 0.125f * Mathf.Rad2Deg * Step;
			Assert.Equal(0.7f * perStep, m_rear.RigidBody.angularVelocity, 1);
			Assert.Equal(0.3f * perStep, m_front.RigidBody.angularVelocity, 1);
			// The front tyre slips at 192.5 deg/s * 0.5 m = 1.68 m/s: (1.68 - 1) / (11 - 1) of the rate.
			Steps(1);
			ParticleSystem skid = m_front.GetComponentInChildren<ParticleSystem>();
			Near(V(1.2f, 1.4f), skid.transform.position);
			Assert.Equal(0.3f * -perStep * Mathf.Deg2Rad * 0.5f - 1f, skid.emissionRate, 3);

			// 20 m/s on a 0.5 m wheel is 2291.8 deg/s: no torque once the spin is past it.
			Steps(9);
			float limit = -20f / 0.5f * Mathf.Rad2Deg;
			// The range allows an overshoot of one rear step, 0.7 × −916.7 ≈ −641.7, past −2291.8
			// before the torque stops.
			Assert.InRange(m_rear.RigidBody.angularVelocity, limit + 0.7f * perStep, limit);
			// With the front wheel lifted its skid emission is expected to stop after one step.
			Touch(m_front, false);
			Steps(1);
			Assert.False(skid.emission.enabled);
		}

		// Holds or releases a button; the next Update hands it to the physics.
		static void Button(string name, bool down)
		{
			// The next frame's Update reads the button, so the fixed steps that follow see it.
			Player.SetButton(name, down);
			Player.Frame();
		}

		[Fact]
		public void BrakeReversesOrHoldsTheWheelsAutoBrakeTiltAndFuel()
		{
			Level(Vector2.zero);
			Rigidbody2D body = m_vp.RigidBody, rear = m_rear.RigidBody, front = m_front.RigidBody;
			// Positive here because braking in reverse spins the wheels counter-clockwise: 100 /
			// 0.125 × 57.296 × 0.02 ≈ 916.7 deg/s per step.
			float perStep = 100f / 0.125f * Mathf.Rad2Deg * Step;
			Wheels(true);
			Button("Brake", true);
			Steps(2);
			// Stopped: braking drives in reverse at half the torque, 70% of it on the rear wheel.
			Assert.Equal(0.35f * perStep, rear.angularVelocity, 1);
			// Moving forward: the handbrake (40) acts only against the forward (clockwise) spin.
			body.velocity = V(5f, 0f);
			// The rear wheel spins forward (clockwise) and the front backward, so only the rear is
			// expected to feel the handbrake.
			rear.angularVelocity = -500f;
			front.angularVelocity = 100f;
			Steps(1);
			// A torque of 40 is 0.4 of the 100 behind perStep: −500 + 366.7.
			Assert.Equal(-500f + 0.4f * perStep, rear.angularVelocity, 1);
			Assert.Equal(100f, front.angularVelocity);

			// Released: after 0.5 s without input the auto-brake (200) acts against forward spin.
			Button("Brake", false);
			rear.angularVelocity = -500f;
			// 20 steps is 0.4 s, under the 0.5 s idle delay, so nothing yet; 10 more cross it.
			Steps(20);
			Assert.Equal(-500f, rear.angularVelocity);
			Steps(10);
			// 200 is twice the 100 behind perStep: −500 + 1833.3.
			Assert.Equal(-500f + 2f * perStep, rear.angularVelocity, 1);
			Assert.Equal(100f, front.angularVelocity);

			// In the air the wheels get no torque; the tilt (50) noses up, capped at 90 deg/s.
			Wheels(false);
			Button("Accelerate", true);
			body.angularVelocity = 0f;
			Steps(40);
			Assert.Equal(100f, front.angularVelocity);
			// At most one step of tilt torque over the cap: 50 / body.inertia in deg/s per step.
			Assert.InRange(body.angularVelocity, 90f, 90f + 50f / body.inertia * Mathf.Rad2Deg * Step);

			// One unit of fuel a second; once empty, neither engine nor tilt act.
			m_car.m_fuelCapacity = 0.1f;
			m_car.RefillFuel();
			// Capacity 0.1 at one unit a second lasts 5 steps: not empty after 4, empty after the
			// 5th.
			Steps(4);
			Assert.False(m_car.IsOutOfFuel);
			Steps(1);
			Assert.True(m_car.IsOutOfFuel);
			Wheels(true);
			body.angularVelocity = 0f;
			Steps(3);
			Assert.Equal(100f, front.angularVelocity);
			// Zero body spin means the tilt did not act either once the fuel ran out.
			Assert.Equal(0f, body.angularVelocity);
		}

		[Fact]
		public void TurboPushesWhileGroundedDrainsAndRechargesAfterItsDelay()
		{
			Level(Vector2.zero);
			int emptyPresses = 0;
			GameController.Instance.TurboUsedWhileOutOfTurbo.AddListener(() => emptyPresses++);
			Button("Turbo", true);
			// Not active until the rear wheel touches ground, although the button is held.
			Assert.False(m_vp.IsTurboActive);
			Touch(m_rear);
			Steps(1);
			Assert.True(m_vp.IsTurboActive);
			float speed = m_vp.WorldVelocity.x, charge = m_vp.RemainingTurbo;
			Steps(10);
			// 10 m/s2 along the vehicle for 10 steps; a full charge lasts 2 s.
			Assert.Equal(speed + 2f, m_vp.WorldVelocity.x, 3);
			// Charge is a fraction: 0.2 s of a 2 s charge is 0.1.
			Assert.Equal(charge - 0.1f, m_vp.RemainingTurbo, 3);
			PSActor fx = m_car.GetPointOfInterest(PointOfInterest.Back).GetComponentInChildren<PSActor>();

			// 101 steps held in total pass the 100 steps a full charge lasts.
			Steps(90);
			Assert.False(m_vp.IsTurboActive);
			Assert.Equal(0f, m_vp.RemainingTurbo);
			Assert.False(fx.GetComponent<ParticleSystem>().emission.enabled);
			Assert.Equal(0, emptyPresses);
			Steps(3);
			// Three more steps held while empty yield three TurboUsedWhileOutOfTurbo calls, one
			// per step.
			Assert.Equal(3, emptyPresses);

			// Released, it fills in 5 s once 2 s have passed since it went off.
			Button("Turbo", false);
			// 90 steps is 1.8 s, still inside the 2 s delay; the 56 more end about 1 s into
			// filling, a fifth of 5 s, hence about 0.2.
			Steps(90);
			Assert.Equal(0f, m_vp.RemainingTurbo);
			Steps(56);
			Assert.InRange(m_vp.RemainingTurbo, 0.19f, 0.21f);
		}

		[Fact]
		public void BothWheelsDownInTimeAfterALongJumpIsAGoodLandingWithItsBoost()
		{
			Level(Vector2.zero);
			Listen(GameController.Instance.GoodLanding, "landing");
			// 30 steps in the air is 0.6 s, past the 0.5 s minimum.
			Steps(30);
			// Contacts at equal height make the line between them horizontal, so the along-line
			// part of (12, −8) is 12, plus 10 boost gives the 22 asserted below.
			m_vp.RigidBody.velocity = V(12f, -8f);
			Touch(m_front, true, 1.2f, 0.9f);
			Steps(1);
			Touch(m_rear, true, -1.2f, 0.9f);
			Steps(1);
			// Along the line between the contacts, plus the boost 10, plus -2 across it.
			Near(V(22f, -2f), m_vp.WorldVelocity);
			Near(V(22f, -2f), m_front.RigidBody.velocity);
			// The halo spawns under the GoodLanding point of interest.
			Assert.NotNull(m_car.GetPointOfInterest(PointOfInterest.GoodLanding).GetComponentInChildren<ParticleSystem>());
			Assert.True(m_sfx.isPlaying);

			// A bump under 0.5 s, or the second wheel down after over 0.8 s, earn nothing.
			Wheels(false);
			// 20 steps is 0.4 s, under 0.5 s, so that landing earns nothing.
			Steps(20);
			Wheels(true);
			Steps(1);
			Wheels(false);
			Steps(30);
			Touch(m_front);
			// 45 steps is 0.9 s between the wheels, over 0.8 s.
			Steps(45);
			Touch(m_rear);
			Steps(1);
			Assert.Equal(new[] { "landing1" }, m_events);
		}

		[Fact]
		public void BackAndFrontFlipsInTheAirAreCounted()
		{
			Level(Vector2.zero);
			Listen(GameController.Instance.BackFlipDetected, "back");
			Listen(GameController.Instance.FrontFlipDetected, "front");
			// Positive spin is counter-clockwise; 90 steps at 360 deg/s is 648 degrees before the
			// rear wheel touches down.
			m_vp.RigidBody.angularVelocity = 360f;
			Steps(90);
			Touch(m_rear);
			// Zero spin for one grounded step between the two spins; the −360 deg/s run for 40
			// steps then turns 288 degrees.
			m_vp.RigidBody.angularVelocity = 0f;
			Steps(1);
			Touch(m_rear, false);
			m_vp.RigidBody.angularVelocity = -360f;
			Steps(40);
			Assert.Equal(new[] { "back1", "back2", "front1" }, m_events);
		}

		[Fact]
		public void PhysicsOverrideAppliesAndResetPutsAStuckVehicleUpright()
		{
			Level(V(0f, -9.8f), c =>
			{
				c.m_overrideVehiclePhysics = true;
				// Gravity scale 0 cancels the level's −9.8 on the vehicle, neverExceedSpeed 30
				// clamps the 50 m/s set below, and torque −200 doubles the drive.
				c.m_vehiclePhysicsOverride = new VehiclePhysicsOverride { gravityScale = 0f, maxSpeed = 5f, neverExceedSpeed = 30f, engineTorque = -200f,
					turboParticles = c.m_vehiclePrefab.GetComponent<VehiclePhysics>().m_turboParticles, goodLandingHaloParticles = new ParticleSystem[0] };
			});
			Assert.Equal(0f, m_vp.RigidBody.gravityScale);
			Wheels(true);
			m_vp.RigidBody.velocity = V(50f, 0f);
			Button("Accelerate", true);
			Steps(2);
			Near(V(30f, 0f), m_vp.WorldVelocity);
			// Torque 200 overshoots the 5 m/s limit (573 deg/s) in one step and then stops.
			float spin = -1.4f * 916.7f;
			Assert.Equal(spin, m_rear.RigidBody.angularVelocity, 0);
			Steps(2);
			Assert.Equal(spin, m_rear.RigidBody.angularVelocity, 0);

			// Upside down, 180 degrees, before the reset through the UI action.
			m_car.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
			Vector3 stuck = m_car.transform.position;
			GameObject.Find("UIActions").GetComponent<UIActions>().ResetVehicle();
			// The reset keeps x, raises the vehicle 3 m and sets its rotation back to 0.
			Near(V(stuck.x, stuck.y + 3f), m_car.transform.position);
			Assert.Equal(0f, m_car.transform.eulerAngles.z);
		}

		static GameObject Pad(GameObject canvas, float x, float y, float w, float h)
		{
			GameObject pad = Child(canvas, "Pad", x, y, typeof(Image));
			((RectTransform)pad.transform).sizeDelta = V(w, h);
			return pad;
		}

		static Touch Finger(float x, TouchPhase phase)
		{
			// Every finger is at y 100, inside the brake and accelerator pads and the turbo pad's
			// 50 to 150 band.
			return new Touch { position = V(x, 100f), phase = phase };
		}

		[Fact]
		public void TouchesMouseAndButtonsOnTheVirtualControlsDriveTheVehicle()
		{
			Level(Vector2.zero);
			GameObject canvas = new GameObject("Controls", typeof(GraphicRaycaster));
			VirtualControls controls = canvas.AddComponent<VirtualControls>();
			// Brake covers x 0 to 480 and accelerator 480 to 960; turbo covers x 850 to 950 and
			// lies inside the accelerator pad too.
			controls.m_brakeButton = Pad(canvas, 240f, 400f, 480f, 800f);
			controls.m_acceleratorButton = Pad(canvas, 720f, 400f, 480f, 800f);
			controls.m_turboButton = Pad(canvas, 900f, 100f, 100f, 100f);
			UIEvents.InputEvents hud = Host.SerializedField<UIEvents.InputEvents>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), "inputEvents");
			Listen(hud.AcceleratorChangeEv, "gas");
			Listen(hud.BrakeChangeEv, "brake");
			Listen(hud.TurboChangeEv, "turbo");

			// x 700 presses the accelerator and x 900 the turbo pad.
			Player.SetTouches(Finger(700f, TouchPhase.Began), Finger(900f, TouchPhase.Stationary));
			Player.Frame();
			Assert.True(m_vp.Input.accelerating && m_vp.Input.turbo && !m_vp.Input.braking);
			// The second finger is gone, so turbo releases; x 100 is on the brake pad and the
			// ended touch lets the accelerator go.
			Player.SetTouches(Finger(100f, TouchPhase.Moved), Finger(700f, TouchPhase.Ended));
			Player.Frame();
			Assert.True(m_vp.Input.braking && !m_vp.Input.accelerating && !m_vp.Input.turbo);
			Player.SetTouches();
			Player.Frame();

			// The mouse keeps the button it pressed until it is released.
			Player.SetTouchSupported(false);
			Player.SetMousePosition(new Vector3(700f, 100f, 0f));
			Player.SetMouseButton(0, true);
			Player.Frame();
			// The held mouse moves onto the brake pad but stays on the accelerator.
			Player.SetMousePosition(new Vector3(100f, 100f, 0f));
			Player.Frame();
			Assert.True(m_vp.Input.accelerating && !m_vp.Input.braking);
			Player.SetMouseButton(0, false);
			Player.Frame();
			Assert.False(m_vp.Input.AnyInputPressed);
			Assert.Equal(new[] { "gas1", "turbo1", "gas0", "brake1", "turbo0", "brake0", "gas1", "gas0" }, m_events);

			// Paused, held buttons give no input; a virtual one let go meanwhile stays let go after.
			Player.SetMouseButton(0, true);
			Player.Frame();
			Player.SetButton("Brake", true);
			GameController.Instance.PauseGame(true);
			Player.Frame();
			Assert.False(m_vp.Input.AnyInputPressed);
			Player.SetMouseButton(0, false);
			Player.SetButton("Brake", false);
			Player.Frame();
			GameController.Instance.PauseGame(false);
			Player.Frame();
			Assert.False(m_vp.Input.AnyInputPressed);
			// Indices 8 and 9 follow the eight events asserted above: the press before the pause
			// and the release during it.
			Assert.Equal(new[] { "brake1", "brake0" }, m_events.GetRange(8, 2));
		}

		[Fact]
		public void LevelSpawnsTheSkinnedVehicleWhichCountsItsCoins()
		{
			Sprite wide = Picture(200);
			Level(Vector2.zero, c =>
			{
				c.m_overrideVehicleSkin = true;
				var skin = new List<VehicleSkin.StringAndSprite>();
				foreach (string name in new[] { "Body", "FrontWheel" })
				{
					skin.Add(new VehicleSkin.StringAndSprite { name = name, sprite = wide });
				}
				c.m_vehicleSkin = new VehicleSkin { partSprites = skin, wheelSprites = skin,
					pointOfInterestOffsets = new[] { new VehicleSkin.PointOfInterestOffset { pointOfInterest = PointOfInterest.Front, offset = V(0.5f, 0f) } } };
			});
			Assert.Same(wide, m_car.transform.Find("Body").GetComponent<SpriteRenderer>().sprite);
			Assert.Same(wide, m_front.GetComponent<SpriteRenderer>().sprite);
			Assert.Null(m_rear.GetComponent<SpriteRenderer>().sprite);
			// Front sits at local x 1.5, plus the 0.5 offset, at the spawn (0, 2): (2, 2).
			Near(V(2f, 2f), m_car.GetPointOfInterest(PointOfInterest.Front).position);
			// Matches the 200 × 100 pixel sprite at 100 pixels per unit.
			Near(V(2f, 1f), m_car.LocalBounds.size);

			UIEvents.HUDEvents hud = Host.SerializedField<UIEvents.HUDEvents>(GameObject.Find("UIEvents").GetComponent<UIEvents>(), "hudEvents");
			// The coin event carries a string, appended as it is: 10 coins per pickup gives "10"
			// then "20".
			hud.GameCoinsChangeEv.AddListener(v => m_events.Add(v));
			for (int i = 0; i < 2; i++)
			{
				Collider2D coin = new GameObject("Coin", typeof(Animator), typeof(BoxCollider2D), typeof(CoinController)).GetComponent<Collider2D>();
				m_car.gameObject.SendMessage("OnTriggerEnter2D", coin);
				Assert.False(coin.enabled);
			}
			Assert.Equal(new[] { "10", "20" }, m_events);
		}

		static Outfit Skins()
		{
			Outfit outfit = ScriptableObject.CreateInstance<Outfit>();
			// One controller per damage level; the damage fact expects index 1 at Smoke and 2 at
			// Fire.
			outfit.m_skinPerDamageLevel = new[] { new AnimatorOverrideController(), new AnimatorOverrideController(), new AnimatorOverrideController() };
			return outfit;
		}

		Collider2D Obstacle(float damage)
		{
			GameObject go = new GameObject("Obstacle", typeof(BoxCollider2D), typeof(VehicleDamageDealer));
			go.GetComponent<VehicleDamageDealer>().m_damageDealtAtMaxSpeed = damage;
			// Each call adds another VehicleTookDamage listener, so a fact calling this twice
			// would log every damage event twice.
			Listen(GameController.Instance.VehicleTookDamage, "dmg");
			return go.GetComponent<Collider2D>();
		}

		void Hit(Collider2D other, Vector2 velocity, Vector2 point, Vector2 normal)
		{
			m_vp.RigidBody.velocity = velocity;
			// The relative velocity is the negated vehicle velocity, as if the obstacle stood
			// still.
			m_car.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(other, Vector2.zero - velocity, new ContactPoint2D(point, normal)));
		}

		[Fact]
		public void AnImpactOnADamageDealerDamagesThePartsNearItAndDetachesTheBrokenOnes()
		{
			Level(Vector2.zero);
			Collider2D rock = Obstacle(50f);
			DamageablePart bumper = m_car.transform.Find("Bumper").GetComponent<DamageablePart>();
			// Contact (1.5, 2) is local (1.5, 0) on the vehicle spawned at (0, 2): 1.5 m from the
			// body and 0.5 m from the bumper.
			Hit(rock, V(10f, 0f), V(1.5f, 2f), V(-1f, 0f));
			// Half the dealer's 20 m/s head-on: 25, so 15.625 at the body 1.5 m off, 12.5 at the
			// bumper 0.5 m off, which breaks away at the vehicle's speed.
			Assert.Equal(84.375f, m_car.VehicleDamage.Health, 3);
			Assert.Null(bumper.transform.parent);
			Assert.True(bumper.GetComponent<Rigidbody2D>().simulated);
			Near(V(10f, 0f), bumper.GetComponent<Rigidbody2D>().velocity);
			Assert.DoesNotContain(bumper, m_car.VehicleDamage.Parts);
			Assert.Equal(new[] { "dmg0" }, m_events);
		}

		[Fact]
		public void TerrainBottomHitsAndBulletsRaiseTheDamageLevelsUntilTheVehicleIsWrecked()
		{
			Outfit outfit = Skins();
			Level(Vector2.zero, c => SynoRoRoot.LevelSettings.settings.m_driverOutfit = outfit);
			// Set after Level, so the terrain dealer also registers the dmg listener.
			SynoRoRoot.AppSettings.m_defaultTerrainVehicleDamageDealer = Obstacle(50f).GetComponent<VehicleDamageDealer>();
			Collider2D hill = new GameObject("Hill", typeof(BoxCollider2D), typeof(Ferr.Ferr2DT_PathTerrain)).GetComponent<Collider2D>();
			// Landing on the bottom (150 to 210 degrees from up) deals 20%: 5, 4.375 at the body.
			Hit(hill, V(0f, -10f), V(0f, 1.5f), V(0f, 1f));
			Assert.Equal(95.625f, m_car.VehicleDamage.Health, 3);

			Hitable hitable = m_car.GetComponentInChildren<Hitable>();
			Transform center = m_car.GetPointOfInterest(PointOfInterest.Center);
			Animator driver = m_car.Seats[SeatRole.Driver].Passenger.m_visualsRoot.GetComponent<Animator>();
			// 50 halved by the multiplier: 95.625 − 25 = 70.625, below 75%.
			hitable.TakeHit(50f);
			Assert.Equal(70.625f, m_car.VehicleDamage.Health, 3);
			Assert.Equal("Smoke(Clone)", center.GetComponentInChildren<ParticleSystem>().name);
			Assert.Same(outfit.m_skinPerDamageLevel[1], driver.runtimeAnimatorController);
			Assert.True(m_sfx.isPlaying);
			// With player damage off the hit must leave health unchanged, and it is switched back
			// on before the next hit.
			UserSettings.m_playerTakesDamage = false;
			hitable.TakeHit(100f);
			Assert.Equal(70.625f, m_car.VehicleDamage.Health, 3);
			UserSettings.m_playerTakesDamage = true;
			// 100 halved is 50: 70.625 − 50 = 20.625, below 25%; the frame lets the Fire effect
			// show.
			hitable.TakeHit(100f);
			Player.Frame();
			Assert.Equal("Fire(Clone)", center.GetComponentInChildren<ParticleSystem>().name);
			Assert.Same(outfit.m_skinPerDamageLevel[2], driver.runtimeAnimatorController);

			m_vp.RigidBody.velocity = V(4f, 0f);
			// Two more 50-point hits take health past zero.
			hitable.TakeHit(100f);
			hitable.TakeHit(100f);
			Assert.True(m_car.VehicleDamage.IsDestroyed && m_car.IsWrecked && !m_car.VehicleInput.InputEnabled);
			Rigidbody2D thrown = driver.GetComponentInParent<Rigidbody2D>();
			Assert.Null(thrown.transform.parent);
			Assert.False(thrown.isKinematic);
			// The vehicle's 4 m/s forward plus the 5 upward ejection impulse.
			Near(V(4f, 5f), thrown.velocity);
			Assert.Null(m_front.transform.parent);
			// Layer 9 is the one named Debris in Level.
			Assert.Equal(9, m_rear.gameObject.layer);
			Assert.Same(m_car.m_wreckedFenderMaterial, m_car.m_fenderObject.GetComponent<Collider2D>().sharedMaterial);
			// dmg0 from the terrain hit, then dmg2 from each of the four TakeHit calls that
			// reached the vehicle, including the one ignored while damage was off.
			Assert.Equal(new[] { "dmg0", "dmg2", "dmg2", "dmg2", "dmg2" }, m_events);
		}

		[Fact]
		public void EnginePitchFollowsTheThrottleAndTheTurboSoundsStartAndEnd()
		{
			Level(Vector2.zero);
			AudioSource engine = m_car.GetComponent<AudioSource>();
			Touch(m_rear);
			Button("Brake", true);
			Steps(1);
			Assert.Equal(2f, engine.pitch);
			Button("Brake", false);
			Steps(1);
			Assert.Equal(1f, engine.pitch);
			Button("Turbo", true);
			Steps(1);
			Assert.True(m_car.VehicleAudio.m_turbo.audioSource.isPlaying);
			Assert.Equal(2f, engine.pitch);
			Assert.False(m_sfx.isPlaying);
			Button("Turbo", false);
			Steps(1);
			Assert.True(m_sfx.isPlaying && !m_car.VehicleAudio.m_turbo.audioSource.isPlaying);
		}

		static PPParticle Particle(GameObject arm, float x, float y)
		{
			// Each particle is a child of the arm, so GetComponentsInChildren later returns them
			// in creation order: shoulder, elbow, hand.
			return Child(arm, "P", x, y, typeof(PPParticle)).GetComponent<PPParticle>();
		}

		[Fact]
		public void RagdollArmHangsKeepingItsLengthsAndAngleAndTheFlagItsLimit()
		{
			Level(V(0f, -10f), c =>
			{
				GameObject arm = Child(c.m_vehiclePrefab.GetComponentInChildren<PassengerController>().m_visualsRoot, "Arm", 0, 0, typeof(PPObject));
				arm.GetComponent<PPObject>().m_damping = 0.9f;
				PPParticle[] p = { Particle(arm, 0f, 0f), Particle(arm, 0.5f, 0f), Particle(arm, 0.5f, -0.5f) };
				// m_isFixed is private; the shoulder at (0, 0) does not move.
				Set(p[0], "m_isFixed", true);
				GameObject joints = Child(arm, "Joints", 0, 0, typeof(PPDistanceConstraint), typeof(PPDistanceConstraint), typeof(PPAngleConstraint), typeof(CharacterPart));
				PPDistanceConstraint[] d = joints.GetComponents<PPDistanceConstraint>();
				// Both distance constraints share the elbow, holding each segment at its initial
				// 0.5 length; the angle constraint keeps the elbow's initial right angle.
				d[0].m_particleA = d[1].m_particleA = p[1];
				d[0].m_particleB = p[0];
				d[1].m_particleB = p[2];
				PPAngleConstraint a = joints.GetComponent<PPAngleConstraint>();
				a.m_referenceParticle = p[0];
				a.m_pivotParticle = p[1];
				a.m_constrainedParticle = p[2];
				a.m_stiffness = 1f;
				// The upper arm's transform is placed from the shoulder to the elbow, as asserted
				// after the arm hangs.
				Set(joints.GetComponent<CharacterPart>(), "jointParticle", p[0]);
				Set(joints.GetComponent<CharacterPart>(), "endParticle", p[1]);
				// The flag stands on the roof, 1 m above the vehicle's origin.
				RotatingWeightAnimation flag = Child(c.m_vehiclePrefab.gameObject, "Flag", 0, 1f, typeof(RotatingWeightAnimation)).GetComponent<RotatingWeightAnimation>();
				flag.m_enableAngleLimits = true;
				flag.m_enableOrientationCorrection = false;
			});
			PPParticle[] q = m_car.GetComponentsInChildren<PPParticle>();
			// Zeroing the vehicle's gravity scale and speed leaves the level's −10 gravity acting
			// only on the arm.
			m_vp.RigidBody.gravityScale = 0f;
			m_vp.RigidBody.velocity = Vector2.zero;
			Vector3 shoulder = q[0].Position;
			// 50 steps, one second, to settle.
			Steps(50);
			// The upper arm hangs from the fixed shoulder; the forearm stays square to it.
			Assert.True(q[1].Position.y < shoulder.y - 0.3f);
			Assert.Equal(0.5f, (q[1].Position - shoulder).magnitude, 2);
			Assert.Equal(0.5f, (q[2].Position - q[1].Position).magnitude, 2);
			Assert.Equal(90f, Vector3.Angle(shoulder - q[1].Position, q[2].Position - q[1].Position), 0);
			Transform upperArm = m_car.GetComponentInChildren<CharacterPart>().transform;
			Near(shoulder, upperArm.position);
			// The upper arm's local up points from shoulder to elbow.
			Near((q[1].Position - shoulder).normalized, upperArm.TransformDirection(new Vector3(0f, 1f, 0f)));

			// The roof flag leans back as the vehicle lurches forward, up to its 30 degrees.
			m_vp.RigidBody.velocity = V(10f, 0f);
			Steps(25);
			Assert.Equal(30f, m_car.transform.Find("Flag").localEulerAngles.z, 2);
		}

		[Fact]
		public void PropsBreakOnceAndABiomboDrivesTheVehicleThroughUnlessTheGameEnded()
		{
			Level(Vector2.zero);
			int kills = 0;
			GameController.Instance.ObstacleKilled.AddListener(() => kills++);
			PropController crate = new GameObject("Crate", typeof(Animator), typeof(AudioSource), typeof(BoxCollider2D), typeof(PropController), typeof(PropDamage)).GetComponent<PropController>();
			crate.m_playerCollisionSounds = new[] { new AudioClip("bump", 1f) };
			crate.GetComponent<PropDamage>().m_breakVelocityPlayer = 5f;
			Collider2D body = m_car.transform.Find("Body").GetComponent<Collider2D>();
			// Touch now names the crate as the other collider.
			m_ground = crate.GetComponent<Collider2D>();
			Touch(m_front);
			// Before m_isGround is set, touching the crate does not ground the wheel.
			Assert.False(m_front.Grounded);
			Set(crate, "m_isGround", true);
			Touch(m_front);
			Assert.True(m_front.Grounded);
			// At 3 m/s the player (threshold 5) only bumps it, anything else (1) breaks it, once.
			foreach (Collider2D other in new[] { body, Obstacle(1f), body })
			{
				crate.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(other, V(3f, 0f), new ContactPoint2D(Vector2.zero, V(1f, 0f))));
				m_events.Add("kills" + kills);
			}
			Assert.True(crate.GetComponent<AudioSource>().isPlaying);
			Assert.Equal(new[] { "kills0", "kills1", "kills1" }, m_events);
			Assert.True(crate.GetComponent<Animator>().enabled && crate.GetComponent<Animator>().GetBool("Break"));
			crate.Die();
			Player.Frame();
			// Unity's overloaded == treats a destroyed object as null once the frame has run.
			Assert.True(crate == null);

			GameObject screen = Player.BuildPrefab(() => new GameObject("Biombo", typeof(Animator), typeof(BoxCollider2D), typeof(BiomboController)));
			screen.GetComponent<BiomboController>().resolutions = new[] { new BiomboController.OverrideAniController() };
			screen.GetComponent<BiomboController>().m_vehicleVelocity = V(8f, 0f);
			for (int pass = 0; pass < 2; pass++)
			{
				// A fresh instance each pass, because a used screen ends with its collider
				// disabled.
				GameObject biombo = UnityEngine.Object.Instantiate(screen);
				biombo.SendMessage("OnTriggerEnter2D", body);
				Assert.True(m_car.CinematicModeEnabled && m_vp.RigidBody.isKinematic && !m_car.VehicleInput.InputEnabled);
				Near(V(8f, 0f), m_vp.WorldVelocity);
				float fuel = m_car.RemainingFuel;
				Steps(5);
				// Fuel does not drain during the 5 cinematic steps.
				Assert.Equal(fuel, m_car.RemainingFuel);
				if (pass == 1)
				{
					// On the second pass the finish line is crossed before leaving the screen, so
					// input must stay disabled after the exit.
					m_car.gameObject.SendMessage("OnTriggerEnter2D", new GameObject("Finish", typeof(BoxCollider2D), typeof(FinishLineController)).GetComponent<Collider2D>());
					Player.Frame();
				}
				biombo.SendMessage("OnTriggerExit2D", body);
				Assert.False(m_car.CinematicModeEnabled || m_vp.RigidBody.isKinematic || biombo.GetComponent<BoxCollider2D>().enabled);
				Assert.True(biombo.GetComponent<Animator>().GetBool("Enter") && biombo.GetComponent<Animator>().GetBool("Leave"));
				Assert.Equal(pass == 0, m_car.VehicleInput.InputEnabled);
			}
		}
	}
}
