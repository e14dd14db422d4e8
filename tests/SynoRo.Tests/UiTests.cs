// The UI bridge and actions, widgets, back key, screen orientation and the framework's small services.
// Widgets are built in a scene of the test's own, with the fields the inspector would set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using FENVEVEX;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	// Stands for the widgets wired to the bridge's events in the inspector: notes what each event brought.
	public class Recorder : MonoBehaviour
	{
		/// <summary>
		/// Static and shared by every Recorder, so it lives on between tests and each test clears
		/// it before it checks.
		/// </summary>
		public static readonly List<string> Heard = new List<string>();
		/// <summary>
		/// Set to the event's field name, so an entry reads like "ProgressValueEv=0.5".
		/// </summary>
		public string m_label;

		// One method for each argument type the events have; the inspector picks the one that matches.
		public void Hear() { Heard.Add(m_label); }
		/// <summary>
		/// The value is appended with its default string form, so the int 7 gives "=7" and the
		/// float 0.5 gives "=0.5".
		/// </summary>
		public void Hear(string value) { Heard.Add(m_label + "=" + value); }
		public void Hear(int value) { Heard.Add(m_label + "=" + value); }
		public void Hear(float value) { Heard.Add(m_label + "=" + value); }
	}

	public class UiTests : GameTest
	{
		// Each serialized event of this bridge (by name) with the static hub of the same base name.
		static List<(string ev, object hub, UnityEventBase e)> Pairs(UIEvents bridge)
		{
			// Triples of the event's field name, the hub object and the bridge's serialized event.
			List<(string, object, UnityEventBase)> pairs = new List<(string, object, UnityEventBase)>();
			// Walks the bridge's non-public instance fields; only fields whose type is nested in
			// UIEvents count as groups, and any other field yields no pairs.
			foreach (FieldInfo group in typeof(UIEvents).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				// Each public static field of a group's type is a hub.
				foreach (FieldInfo hub in group.FieldType.DeclaringType == typeof(UIEvents) ? group.FieldType.GetFields(BindingFlags.Static | BindingFlags.Public) : new FieldInfo[0])
				{
					// The event is the group's field named after the hub plus "Ev"; a hub without
					// such a field makes GetField return null, and the test fails with an
					// exception.
					pairs.Add((hub.Name + "Ev", hub.GetValue(null), (UnityEventBase)group.FieldType.GetField(hub.Name + "Ev").GetValue(group.GetValue(bridge))));
				}
			}
			return pairs;
		}

		// A scene whose bridge has a recorder on every event, wired before it wakes and starts.
		static UIEvents WiredBridge()
		{
			// Assigned inside the build callback, which runs during LoadScene's frame.
			UIEvents bridge = null;
			LoadScene(() =>
			{
				bridge = new GameObject("UIEvents").AddComponent<UIEvents>();
				foreach (var pair in Pairs(bridge))
				{
					Recorder recorder = new GameObject(pair.ev).AddComponent<Recorder>();
					recorder.m_label = pair.ev;
					// "Hear" resolves to the overload that matches the event's argument type. The
					// wiring happens in the build callback, before the bridge's Awake and Start,
					// so anything the bridge raises on start is recorded too.
					pair.e.AddPersistentListener(recorder, "Hear");
				}
			});
			return bridge;
		}

		// Raises the hub with a value of its argument type, and gives that value (null for none).
		static object RaiseHub(object hub)
		{
			// Each hub is an event object with an Invoke method taking zero or one argument.
			MethodInfo invoke = hub.GetType().GetMethod("Invoke");
			object[] args = new object[invoke.GetParameters().Length];
			if (args.Length == 1)
			{
				System.Type type = invoke.GetParameters()[0].ParameterType;
				// A string gets "text" and an int gets 7; any other single type gets 0.25f, so a
				// hub with some other argument type would make Invoke throw.
				args[0] = type == typeof(string) ? "text" : type == typeof(int) ? (object)7 : 0.25f;
			}
			invoke.Invoke(hub, args);
			// The value is returned so the caller can build the expected "Ev=value" entry.
			return args.Length == 0 ? null : args[0];
		}

		static void SetDynamicImages(params Image[] images)
		{
			// Sets the private image list on a new DynamicSprites object in the active scene;
			// called with no images, the list is empty.
			typeof(DynamicSprites).GetField("dynamicImages", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(new GameObject("DynamicSprites").AddComponent<DynamicSprites>(), images);
		}

		static void ResetCounters()
		{
			// These counters are static and survive earlier tests, so counting starts again from
			// zero here.
			foreach (string counter in new[] { "spinnerCounter", "inputBlockerCounter" })
			{
				typeof(UIActions).GetField(counter, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
			}
			Recorder.Heard.Clear();
		}

		[Fact]
		public void SpinnerAndInputBlockerShowWhileAnyCallerNeedsThem()
		{
			Boot();
			// Wired after Boot so that the recorders hear the calls below.
			WiredBridge();
			ResetCounters();

			// The spinner is counted: 0→1 raises ShowSpinnerEv, 1→2 raises nothing, and the first
			// false only brings it back to 1, so no hide is heard yet.
			UIActions.ShowSpinner(true);
			UIActions.ShowSpinner(true);
			UIActions.SetSpinnerProgress(0.5f, "Loading");
			UIActions.ShowSpinner(false);
			Assert.Equal(new[] { "ShowSpinnerEv", "ProgressValueEv=0.5", "ProgressMessageEv=Loading" }, Recorder.Heard);
			// 1→0 raises HideSpinnerEv, and the next true 0→1 shows it again, giving entries 3 and
			// 4.
			UIActions.ShowSpinner(false);
			UIActions.ShowSpinner(true);
			Assert.Equal(new[] { "HideSpinnerEv", "ShowSpinnerEv" }, Recorder.Heard.GetRange(3, 2));

			// The blocker as the screens set it, counted the same way.
			Recorder.Heard.Clear();
			// BlockInput and ShowInputBlocker share one counter: true 0→1 raises Block, true →2,
			// false →1, false 0 raises Unblock, and true 0→1 raises Block again.
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			actions.BlockInput(true);
			UIActions.ShowInputBlocker(true);
			actions.BlockInput(false);
			UIActions.ShowInputBlocker(false);
			actions.BlockInput(true);
			Assert.Equal(new[] { "BlockInputEv", "UnblockInputEv", "BlockInputEv" }, Recorder.Heard);
		}

		// The HUD and menu scenes as far as the loader needs them: their DynamicSprites, with no images listed.
		static void RegisterHudAndMenu()
		{
			foreach (string scene in new[] { "Hud", "MainMenu" })
			{
				// Registered so that the level and menu loads below find these scenes; each gets
				// an empty DynamicSprites.
				Player.RegisterScene(scene, () => SetDynamicImages());
			}
		}

		[Fact]
		public void ScreenHandlersReachTheGameAndItsLoader()
		{
			Boot();
			RegisterHudAndMenu();
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			// Kept across the scene loads that follow, so the same actions object keeps working.
			UnityEngine.Object.DontDestroyOnLoad(actions.gameObject);

			actions.LoadDemoGame();
			// LoadDemoGame sets the demo's game ID and creates the loader the later calls use.
			Assert.Equal(UserSettings.m_demoGameID, SynoRoRoot.GameID);
			Assert.NotNull(SynoRoRoot.Loader);

			// The scene loads asynchronously, so 30 frames are run before its name is checked.
			actions.StartLevel(3);
			Assert.Equal(3, SynoRoRoot.LastLevelPlayed);
			Assert.Equal(3, SynoRoRoot.Loader.ActiveLevel);
			Player.RunFrames(30);
			// The level's scene name is the game ID plus "_Level" and the number in two digits: 3
			// gives "_Level03".
			Assert.Equal(SynoRoRoot.GameID + "_Level03", SceneManager.GetActiveScene().name);

			GameObject hud = GameObject.Find("DynamicSprites");
			// Reloading a level destroys the old DynamicSprites object (it then compares equal to
			// null) and loads the same level scene again.
			actions.ReloadLevel();
			Player.RunFrames(30);
			Assert.True(hud == null);
			Assert.NotNull(GameObject.Find("DynamicSprites"));
			Assert.Equal(SynoRoRoot.GameID + "_Level03", SceneManager.GetActiveScene().name);

			actions.LoadMenu();
			Player.RunFrames(30);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			// In the menu there is no active level (-1), and ReloadLevel leaves the menu's object
			// in place.
			Assert.Equal(-1, SynoRoRoot.Loader.ActiveLevel);
			GameObject menu = GameObject.Find("DynamicSprites");
			actions.ReloadLevel();
			Player.RunFrames(30);
			Assert.True(menu != null);

			actions.LoadGameSelection();
			// Going back to game selection clears the game ID to empty and shows the Splash scene
			// in portrait.
			Assert.Equal("", SynoRoRoot.GameID);
			Player.RunFrames(30);
			Assert.Equal("Splash", SceneManager.GetActiveScene().name);
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		}

		[Fact]
		public void ResetAndTheDemoCheatReachTheSavedProgress()
		{
			Boot();
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			actions.LoadDemoGame();
			PersistentData.CurrentLevel = 4;
			SynoRoRoot.LastLevelPlayed = 4;

			// Outside demo mode the cheat does nothing; in demo mode two calls take the level from
			// 4 to 5, not to 6.
			actions.CheatUnlockLevel();
			Assert.Equal(4, PersistentData.CurrentLevel);
			UserSettings.m_isDemo = true;
			actions.CheatUnlockLevel();
			actions.CheatUnlockLevel();
			Assert.Equal(5, PersistentData.CurrentLevel);

			// Back to level 0 with the full game's default vehicle (the item database is not loaded here, so the reset stops there).
			PersistentData.VehicleSelected = "UVAW1_F0001";
			// The reset sets the level to 0 and the vehicle to "UVDW5_" plus the current game ID.
			actions.ResetGame();
			Assert.Equal(0, PersistentData.CurrentLevel);
			Assert.Equal("UVDW5_" + SynoRoRoot.GameID, PersistentData.VehicleSelected);
		}

		// The settings a test changed; and a load that stopped half way (no content here) keeps the item database's lock.
		public override void Dispose()
		{
			// These are static and would leak into the next test; releasing a lock that is not
			// held does nothing (see the CoLock test).
			UserSettings.m_isDemo = false;
			DB.DBReady = false;
			CoLock.ReleaseLock("DBLOAD_LOCK");
		}

		[Fact]
		public void BridgeStartSendsTheSavedSettingsVersionsPriceAndRanking()
		{
			// The game ID is cleared through reflection, so the first bridge starts with no game
			// chosen and sends no coins or items.
			typeof(SynoRoRoot).GetProperty("GameID").SetValue(null, null);
			Boot();
			Assert.True(SynoRoRoot.InitOk);
			// The bridge reports each of these flags as "on" or "off".
			PersistentData.SoundFxCfg = true;
			PersistentData.MusicCfg = false;
			PersistentData.PreserveBattery = true;
			PersistentData.PlayClipsEnabled = false;
			Recorder.Heard.Clear();

			WiredBridge();

			// The start-up sends come in this fixed order: the four settings, then ranking,
			// versions and price.
			Assert.Equal(new[]
			{
				"InitSoundEv=on", "InitMusicEv=off", "InitPreserveBatteryEv=on", "InitPlayClipsEnabledEv=off",
				"RankingConfigEv=" + HYRoot.Ranking.RankingType,
				"VersionStringEv=" + SynoRoRoot.GetGameVersionString(),
				"BundleVersionStringEv=" + DB.dbVersion + "-" + DB.dbRevision,
				"PremiumPriceStringEv=" + PurchasesManager.GetPremiumIAPPriceWithFormat()
			}, Recorder.Heard);
			Assert.StartsWith("1_0 - ", SynoRoRoot.GetGameVersionString());

			// With a game chosen: its coins; with the item database ready: the equipped items; in a demo: the cheat first.
			new GameObject("UIActions").AddComponent<UIActions>().LoadDemoGame();
			PersistentData.AddCoins(250, SynoRoRoot.GameID);
			PersistentData.VehicleSelected = "UVAW1_F0001";
			UserSettings.m_isDemo = true;
			DB.DBReady = true;
			Recorder.Heard.Clear();
			WiredBridge();
			// Only the first six entries are checked; the rest repeat the first list.
			Assert.Equal(new[] { "TotalCoinsChangeEv=250", "EquipVehicleEv=UVAW1_F0001", "EquipWeaponEv=", "EquipOutfitEv=", "DemoCheatEv", "InitSoundEv=on" }, Recorder.Heard.GetRange(0, 6));
		}

		[Fact]
		public void DynamicSpritesAreSwappedFromTheMainBundle()
		{
			Boot();
			new GameObject("UIActions").AddComponent<UIActions>().LoadDemoGame();
			// The game's main bundle on the device, where the PlayClips SDK keeps it, loaded as the game load does.
			string folder = Path.Combine(Application.persistentDataPath, "playclips", PlayClipsManager.PlayClipsWrapper.GetChannelName(SynoRoRoot.GameID), "main_android");
			Directory.CreateDirectory(folder);
			// The bundle holds the sprites ui_play and ui_lock plus two assets; the mixer is
			// registered so that LoadMainBundle can load it.
			Player.WriteAssetBundle(Path.Combine(folder, "main"), null, new[] { "ui_play", "ui_lock" }, new[] { "InOutfit", "MainMixer" });
			Player.RegisterBundleObject("main", "MainMixer", new AudioMixer("MainMixer", new[] { "Master/Gameplay", "Master/Music" }, new[] { "Gameplay", "Pause" }));
			// Runs as a coroutine; three frames let it finish before the sprites are swapped.
			HYRoot.StartCo(SynoRoRoot.Loader.LoadMainBundle());
			Player.RunFrames(3);

			Image plain = null;
			ButtonStates button = null;
			// Kept to prove the state's sprite is replaced by a new object of the same name.
			Sprite lockSprite = NewSprite("ui_lock");
			LoadScene(() =>
			{
				plain = new GameObject("Logo").AddComponent<Image>();
				plain.sprite = NewSprite("ui_play");
				button = StatesButton("Locked");
				button.States[0] = new ButtonStates.StateElement { name = "Locked", NormalSprite = lockSprite, PressedSprite = lockSprite };
				button.States[1] = new ButtonStates.StateElement { name = "Unlocked", NormalSprite = NewSprite("ui_play") };
				SetDynamicImages(plain, button.GetComponent<Image>());
			});
			Sprite before = plain.sprite;

			// Each listed image gets the bundle's sprite of the same name, and so does each state
			// sprite of a ButtonStates on those images.
			DynamicSprites.LoadSprites();

			Assert.Equal("ui_play", plain.sprite.name);
			Assert.NotSame(before, plain.sprite);
			ButtonStates.StateElement locked = button.States[0];
			Assert.Equal("ui_lock", locked.NormalSprite.name);
			Assert.NotSame(lockSprite, locked.NormalSprite);
			// Both sprites were the one lockSprite, so both get the same loaded object; the
			// Unlocked state gets the very object the logo shows, one loaded sprite per name.
			Assert.Same(locked.NormalSprite, locked.PressedSprite);
			Assert.Same(plain.sprite, button.States[1].NormalSprite);
			// The button's image still shows the old sprite until its state is set again, which
			// then picks up the swapped one.
			Assert.Same(lockSprite, button.GetComponent<Image>().sprite);
			button.State = "Unlocked";
			Assert.Same(plain.sprite, button.GetComponent<Image>().sprite);
		}

		[Fact]
		public void EveryHubReachesItsSerializedEventUntilTheBridgeIsDestroyed()
		{
			Boot();
			UIEvents bridge = WiredBridge();
			var pairs = Pairs(bridge);
			// The count of hub–event pairs is fixed at 64, so adding or removing a hub changes
			// this number.
			Assert.Equal(64, pairs.Count);

			foreach (var pair in pairs)
			{
				Recorder.Heard.Clear();
				object arg = RaiseHub(pair.hub);
				// Exactly one entry each time: every hub reaches only its own event and recorder.
				Assert.Equal(new[] { arg == null ? pair.ev : pair.ev + "=" + arg }, Recorder.Heard);
			}

			// Destroy takes effect at the end of the frame, hence the frame before the hubs are
			// raised again; after it, no recorder hears anything.
			UnityEngine.Object.Destroy(bridge.gameObject);
			Player.Frame();
			Recorder.Heard.Clear();
			foreach (var pair in pairs)
			{
				RaiseHub(pair.hub);
			}
			Assert.Empty(Recorder.Heard);
		}

		static void LoadScene(Action build)
		{
			// The same scene name is registered again on each call with a new build callback; one
			// frame completes the load.
			Player.RegisterScene("UiTest", build);
			SceneManager.LoadSceneAsync("UiTest");
			Player.Frame();
		}

		static Sprite NewSprite(string name)
		{
			// A small 4x4 texture with a centred pivot is enough, since the code under test finds
			// sprites by name.
			Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		static ButtonStates.StateElement State(string name)
		{
			// Sprite names end in _n, _p, _h or _d, so the checks can tell which slot is shown.
			return new ButtonStates.StateElement { name = name, NormalSprite = NewSprite(name + "_n"), PressedSprite = NewSprite(name + "_p"), HighlightedSprite = NewSprite(name + "_h"), DisabledSprite = NewSprite(name + "_d") };
		}

		// A button with the states "Locked" and "Unlocked"; each state's macro opens its own URL through UIActions.
		static ButtonStates StatesButton(string initialState)
		{
			// Each button gets its own UIActions; OpenUrl calls show up in Player.OpenedUrls.
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			ButtonStates button = new GameObject("LevelButton").AddComponent<ButtonStates>();
			button.initialState = initialState;
			button.States.Add(State("Locked"));
			button.States.Add(State("Unlocked"));
			// The macro component is fetched without being added, so it comes with ButtonStates.
			HYUIMacro macros = button.GetComponent<HYUIMacro>();
			foreach (string name in new[] { "Locked", "Unlocked" })
			{
				HYUIMacro.Macro macro = new HYUIMacro.Macro { name = name };
				// Each macro's action opens "url:" plus its state's name, so the opened URL shows
				// which state's macro ran.
				macro.actions.AddPersistentListener(actions, "OpenUrl", "url:" + name);
				macros.Macros.Add(macro);
			}
			return button;
		}

		[Fact]
		public void ButtonStateShowsItsSpritesAndAClickRunsThatStatesMacro()
		{
			ButtonStates button = null;
			// The initial state Unlocked picks Unlocked's normal sprite for the image and its
			// pressed sprite for the Button's sprite state.
			LoadScene(() => button = StatesButton("Unlocked"));
			Image image = button.GetComponent<Image>();

			Assert.Equal("Unlocked_n", image.sprite.name);
			Assert.Equal("Unlocked_p", button.GetComponent<Button>().spriteState.pressedSprite.name);
			Player.Click(button.gameObject);
			Assert.Equal(new[] { "url:Unlocked" }, Player.OpenedUrls);

			button.State = "Locked";
			// After the state changes, a click runs the Locked macro and the disabled slot holds
			// Locked's sprite.
			Player.Click(button.gameObject);
			Assert.Equal("Locked_n", image.sprite.name);
			Assert.Equal("Locked_d", button.GetComponent<Button>().spriteState.disabledSprite.name);
			Assert.Equal(new[] { "url:Unlocked", "url:Locked" }, Player.OpenedUrls);
		}

		[Fact]
		public void ButtonStatesStartOnTheFirstStateKeepUnknownOnesAndInitOnce()
		{
			ButtonStates first = null;
			ButtonStates early = null;
			LoadScene(() =>
			{
				// A null initial state falls back to the first state in the list, "Locked".
				first = StatesButton(null);
				(early = StatesButton("Locked")).gameObject.SetActive(false);
			});
			Assert.Equal("Locked", first.State);
			// An unknown name is ignored: the state and its sprite stay as they were.
			first.State = "Gone";
			Assert.Equal("Locked", first.State);
			Assert.Equal("Locked_n", first.GetComponent<Image>().sprite.name);

			// Set before its Awake: it initialises then, and waking later adds no second click listener.
			early.State = "Unlocked";
			// A single URL after the click shows that the button has exactly one click listener.
			early.gameObject.SetActive(true);
			Player.Click(early.gameObject);
			Assert.Equal(new[] { "url:Unlocked" }, Player.OpenedUrls);

			// Every macro of that name runs; a name with no macro does nothing.
			HYUIMacro macros = first.GetComponent<HYUIMacro>();
			// The same macro is added twice under "Locked", so invoking "Locked" opens its URL
			// twice.
			macros.Macros.Add(macros.Macros[0]);
			macros.InvokeMacro("Locked");
			macros.InvokeMacro("Hidden");
			Assert.Equal(new[] { "url:Unlocked", "url:Locked", "url:Locked" }, Player.OpenedUrls);
		}

		// A horizontal pager of 5 pages 800 wide in an 800 wide viewport; the content's first page fills the viewport.
		static ScrollSnapper Pager(bool inertia)
		{
			// The ScrollRect makes the transform a RectTransform, so the cast works.
			ScrollRect scroll = new GameObject("Pager").AddComponent<ScrollRect>();
			((RectTransform)scroll.transform).sizeDelta = new Vector2(800, 600);
			scroll.inertia = inertia;
			scroll.vertical = false;
			GameObject content = new GameObject("Content");
			content.AddComponent<Image>();
			content.transform.SetParent(scroll.transform, false);
			content.transform.localPosition = new Vector3(-400, 0, 0);
			scroll.content = (RectTransform)content.transform;
			for (int i = 0; i < 5; i++)
			{
				new GameObject("Page" + i).AddComponent<Image>().transform.SetParent(content.transform, false);
			}
			ScrollSnapper snapper = scroll.gameObject.AddComponent<ScrollSnapper>();
			// 5 screens of 800 make the content 4000 wide (checked below), and page i sits at
			// i*800+400, so page 2 is at 2000.
			snapper.screens = 5;
			snapper.snapInV = false;
			snapper.screenWidth = 800;
			snapper.screenHeight = 600;
			return snapper;
		}

		[Fact]
		public void PagesSnapToTheNearestPageAfterADrag()
		{
			ScrollSnapper snapper = null;
			LoadScene(() => snapper = Pager(false));
			ScrollRect scroll = snapper.GetComponent<ScrollRect>();
			Assert.Equal(new Vector2(4000, 600), scroll.content.sizeDelta);
			Assert.Equal(new Vector3(2000, 0, 0), scroll.content.GetChild(2).localPosition);
			Assert.True(scroll.content.GetChild(0).gameObject.activeSelf);
			// Only pages in view are active: at first only page 0.
			Assert.False(scroll.content.GetChild(1).gameObject.activeSelf);

			// Dragged part way to the next page: both pages in view are shown.
			snapper.OnDrag(null);
			// Moving the content from -400 to -700 shifts it 300 to the left, which brings page 1
			// partly into view next to page 0.
			scroll.content.localPosition = new Vector3(-700, 0, 0);
			Player.Frame();
			Assert.True(scroll.content.GetChild(0).gameObject.activeSelf && scroll.content.GetChild(1).gameObject.activeSelf);
			Assert.False(scroll.content.GetChild(2).gameObject.activeSelf);

			// With 5 pages the normalized position is page/4: 0.6 is page 2.4, the nearest page is
			// 2, and 2/4 gives 0.5.
			scroll.horizontalNormalizedPosition = 0.6f;
			snapper.OnEndDrag(null);
			Player.Frame();

			Assert.Equal(0.5f, scroll.horizontalNormalizedPosition);
		}

		[Fact]
		public void AFlickWithInertiaSnapsOnePageOnOnceItSlowsDown()
		{
			ScrollSnapper snapper = null;
			LoadScene(() => snapper = Pager(true));
			ScrollRect scroll = snapper.GetComponent<ScrollRect>();

			// Flung towards the next pages: nothing happens until the scroll is slower than the threshold.
			scroll.horizontalNormalizedPosition = 0.35f;
			scroll.velocity = new Vector2(-2000, 0);
			snapper.OnEndDrag(null);
			Player.RunFrames(5);
			Assert.Equal(0.35f, scroll.horizontalNormalizedPosition);

			scroll.velocity = new Vector2(-500, 0);
			Player.RunFrames(300);
			Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 4);

			// A new drag stops the snap where it is.
			scroll.velocity = Vector2.zero;
			// OnDrag right after OnEndDrag cancels the pending snap, so the position stays at 0.8.
			scroll.horizontalNormalizedPosition = 0.8f;
			snapper.OnEndDrag(null);
			snapper.OnDrag(null);
			Player.RunFrames(60);
			Assert.Equal(0.8f, scroll.horizontalNormalizedPosition);
		}

		[Fact]
		public void FillMovesUpTowardItsTargetOnly()
		{
			HYImageFillInterpolation fill = null;
			LoadScene(() => fill = new GameObject("Bar").AddComponent<HYImageFillInterpolation>());
			Image image = fill.GetComponent<Image>();
			Assert.Equal(0f, image.fillAmount);

			// The fill rises slowly: after 60 frames it is only about 0.14–0.15, and after 3000
			// more it is close to 0.8 without passing it.
			fill.Fill(0.8f);
			Player.RunFrames(60);
			Assert.InRange(image.fillAmount, 0.14f, 0.15f);
			Player.RunFrames(3000);
			Assert.InRange(image.fillAmount, 0.79f, 0.8001f);

			// A target lower than the current fill is ignored; the bar never moves down.
			fill.Fill(0.3f);
			Player.RunFrames(60);
			Assert.InRange(image.fillAmount, 0.79f, 0.8001f);
		}

		[Fact]
		public void TypedTextIsKeptInConfigAndShownAgain()
		{
			// Initialised first, since the input field reads and writes Config.
			Config.StaticInit();
			HYInputField field = null;
			LoadScene(() => (field = new GameObject("Name").AddComponent<HYInputField>()).key = "Nickname");
			InputField input = field.GetComponent<InputField>();
			Assert.Equal("", input.text);

			input.text = "Rider";
			// Ending the edit stores the text under the section "UserInput" and the field's key;
			// re-enabling the field shows the stored text again after it was cleared.
			input.onEndEdit.Invoke("Rider");
			input.text = "";
			field.gameObject.SetActive(false);
			field.gameObject.SetActive(true);

			Assert.Equal("Rider", Config.GetString("UserInput", "Nickname"));
			Assert.Equal("Rider", input.text);
		}

		[Fact]
		public void SyncMacroFiresOnItsNthSetAndTrackerFollowsOpenScreens()
		{
			HYUISyncMacro sync = null;
			ScreenTracker shop = null;
			LoadScene(() =>
			{
				UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
				sync = new GameObject("Sync").AddComponent<HYUISyncMacro>();
				// With numTimes 3 the actions run on the third Set only; the fourth does not run
				// them again.
				sync.numTimes = 3;
				sync.actions = new UnityEvent();
				sync.actions.AddPersistentListener(actions, "OpenUrl", "all loaded");
				shop = new GameObject("Shop").AddComponent<ScreenTracker>();
				shop.ScreenName = "Shop";
			});

			sync.Set();
			sync.Set();
			Assert.Empty(Player.OpenedUrls);
			sync.Set();
			sync.Set();
			Assert.Equal(new[] { "all loaded" }, Player.OpenedUrls);

			// The tracker reports its screen as open while it is enabled; disabling it, or
			// destroying it once the frame ends, takes it off.
			Assert.True(ScreenTracker.IsScreenEnabled("Shop"));
			shop.gameObject.SetActive(false);
			Assert.False(ScreenTracker.IsScreenEnabled("Shop"));
			shop.gameObject.SetActive(true);
			Assert.True(ScreenTracker.IsScreenEnabled("Shop"));
			UnityEngine.Object.Destroy(shop.gameObject);
			Player.Frame();
			Assert.False(ScreenTracker.IsScreenEnabled("Shop"));
		}

		static void PressBack()
		{
			// Held for one frame and released for one, so this counts as one press.
			Player.SetKey(KeyCode.Escape, true);
			Player.Frame();
			Player.SetKey(KeyCode.Escape, false);
			Player.Frame();
		}

		[Fact]
		public void BackKeyRunsTheActiveProxyOrSendsTheGameToTheBackground()
		{
			// The static count is reset before the scene adds its single proxy.
			BackButtonProxy.numButtons = 0;
			BackButtonProxy proxy = null;
			LoadScene(() =>
			{
				UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
				new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
				proxy = new GameObject("CloseShop").AddComponent<BackButtonProxy>();
				proxy.GetComponent<Button>().onClick.AddPersistentListener(actions, "OpenUrl", "close shop");
			});

			PressBack();
			// With an active proxy, Back clicks its button and the game stays in the foreground.
			Assert.Equal(new[] { "close shop" }, Player.OpenedUrls);
			Assert.Equal(0, Player.TaskMovedToBackCount);

			proxy.gameObject.SetActive(false);
			// With no active proxy, Back moves the task to the background once and opens no URL.
			PressBack();
			Assert.Equal(1, Player.TaskMovedToBackCount);
			Assert.Single(Player.OpenedUrls);
		}

		[Fact]
		public void OrientationRequestTurnsTheScreenAndLocksAutoRotationToItsFamily()
		{
			ScreenOrientationManager manager = null;
			LoadScene(() => manager = new GameObject("Globals").AddComponent<ScreenOrientationManager>());
			// Two frames let the manager apply the portrait default to autorotation.
			Player.RunFrames(2);
			Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown && !Screen.autorotateToLandscapeLeft);
			// A landscape device leaves the screen in portrait while only the portrait family may
			// rotate.
			Player.SetDeviceOrientation(DeviceOrientation.LandscapeLeft);
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);

			Player.SetDeviceOrientation(DeviceOrientation.LandscapeRight);
			// The landscape request turns the screen at once to the device's landscape side; two
			// frames later autorotation is limited to landscape, so the next device turn is
			// followed.
			manager.DesiredOrientation = SynoRoScreenOrientation.Landscape;
			Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
			Player.RunFrames(2);
			Assert.True(!Screen.autorotateToPortrait && !Screen.autorotateToPortraitUpsideDown && Screen.autorotateToLandscapeRight);
			Player.SetDeviceOrientation(DeviceOrientation.LandscapeLeft);
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);

			// One switch at a time: a request made while a switch runs is applied when it ends.
			Player.SetDeviceOrientation(DeviceOrientation.PortraitUpsideDown);
			// The Portrait request starts a switch, and the Landscape request made during it
			// waits; three frames later Landscape is in force.
			manager.DesiredOrientation = SynoRoScreenOrientation.Portrait;
			manager.DesiredOrientation = SynoRoScreenOrientation.Landscape;
			Assert.Equal(ScreenOrientation.PortraitUpsideDown, Screen.orientation);
			Player.RunFrames(3);
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
			Assert.Equal(SynoRoScreenOrientation.Landscape, manager.DesiredOrientation);
			Assert.True(Screen.autorotateToLandscapeLeft && !Screen.autorotateToPortrait);
		}

		[Fact]
		public void CoLockHasOneHolderAtATime()
		{
			object key = new object();
			// The first GetLock takes the key and a second one fails while it is held; keys are
			// independent, and releasing a free key does nothing.
			Assert.True(CoLock.GetLock(key));
			Assert.False(CoLock.GetLock(key));
			Assert.True(CoLock.IsLocked(key));
			Assert.True(CoLock.GetLock("other"));
			CoLock.ReleaseLock(key);
			CoLock.ReleaseLock(key);
			Assert.False(CoLock.IsLocked(key));
			Assert.True(CoLock.GetLock(key));
			CoLock.ReleaseLock(key);
			CoLock.ReleaseLock("other");
		}

		[Fact]
		public void ErrorsAreKeptInTheErrorListInThisShippingBuild()
		{
			// The list is static, so it is cleared before and after the test.
			Log.ErrorList.Clear();
			Log.Error("Backend error {0} on {1}", -501, "getpurchasevalidation");
			// With no arguments the text is stored as is and its braces are not formatted; an enum
			// value is stored by its name.
			Log.Error("50% {0}");
			Log.Error(BackEndErrCode.ServerBusy);
			// {1} with one argument throws a FormatException inside Log.Error, which catches it
			// and stores a message about it instead.
			Log.Error("bad {1}", "x");

			Assert.Equal("Backend error -501 on getpurchasevalidation", Log.ErrorList[0]);
			Assert.Equal("50% {0}", Log.ErrorList[1]);
			Assert.Equal("ServerBusy", Log.ErrorList[2]);
			Assert.StartsWith("Exception raised in Log.Error: System.FormatException", Log.ErrorList[3]);
			Assert.Equal(4, Log.ErrorList.Count);
			// None of these reach the Unity log as errors.
			Assert.DoesNotContain(Player.Logs, l => l.type == LogType.Error);
			Log.ErrorList.Clear();
		}

		[Fact]
		public void ByteReaderReadsLinesAndKeyValuePairs()
		{
			// The reader trims keys and values, turns \n into a line break, splits only at the
			// first '=', skips comment lines, lines with no '=' and lines with an empty key, and
			// lets a repeated key keep its last value, which leaves 3 entries.
			byte[] text = Encoding.UTF8.GetBytes("\r\n// comment=no\n_TITLE = Sin Rodeos \r\n_BODY=Line one\\nline two\r\n\r\nnoequals\n=novalue\n_URL=http://x/?a=b\n_TITLE=Again");
			// ReadLine strips \r, skips empty lines and returns null at the end.
			ByteReader lines = new ByteReader(Encoding.UTF8.GetBytes("first\r\n\r\nlast"));
			Assert.Equal("first", lines.ReadLine());
			Assert.Equal("last", lines.ReadLine());
			Assert.Null(lines.ReadLine());

			Dictionary<string, string> dict = new ByteReader(text).ReadDictionary();

			Assert.Equal(3, dict.Count);
			Assert.Equal("Again", dict["_TITLE"]);
			Assert.Equal("Line one\nline two", dict["_BODY"]);
			Assert.Equal("http://x/?a=b", dict["_URL"]);
		}
	}
}
