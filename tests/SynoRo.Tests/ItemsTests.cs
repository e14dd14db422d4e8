// Items: selection screens, equipped and reward items, the shop and its card game, item drops. The item database is in bundles on
// the device, as the content server delivers them, loaded by the game's own load; menu, map and level are built as their scenes would be.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FENVEVEX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	public class ItemsTests : GameTest
	{
		const string Game = "F0001";

		public ItemsTests()
		{
			SetStatic(typeof(UIActions), "inputBlockerCounter", 0);
			Recorder.Heard.Clear();
		}

		static T Widget<T>(string name, Component parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent?.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		static Sprite NewSprite(string name)
		{
			Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		// A bundle where the PlayClips SDK keeps a downloaded media: a text asset, the items' icons and objects, the build's footer.
		static void WriteBundle(string channel, string media, string textName, Hashtable text, Dictionary<string, UnityEngine.Object> objects)
		{
			string path = Path.Combine(Application.persistentDataPath, "playclips", channel, media, media);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			Player.WriteAssetBundle(path, new Dictionary<string, byte[]> { { textName, Encoding.UTF8.GetBytes(Json.jsonEncode(text)) } },
				objects.Keys.Select(id => id + "T").ToArray(), objects.Keys.ToArray());
			AssetBundleHeader.AddCrcToBundle(path, 1, "1.0", 1, "1");
			foreach (KeyValuePair<string, UnityEngine.Object> obj in objects)
			{
				Player.RegisterBundleObject(media, obj.Key, obj.Value);
			}
		}

		// Items by ID, name "N"+ID, world, rank, weight and UI order; the second letter tells vehicle, weapon or outfit. Shared ones start with 'C'.
		static Hashtable Tables(params object[] items)
		{
			Hashtable tables = new Hashtable { { "Vehicles", new ArrayList() }, { "Weapons", new ArrayList() }, { "Outfits", new ArrayList() } };
			for (int i = 0; i < items.Length; i += 5)
			{
				string id = (string)items[i];
				((ArrayList)tables[id[1] == 'V' ? "Vehicles" : id[1] == 'W' ? "Weapons" : "Outfits"]).Add(new Hashtable { { "ID", id }, { "Name", "N" + id },
					{ "World", Convert.ToDouble(items[i + 1]) }, { "Rank", items[i + 2] }, { "Weight", Convert.ToDouble(items[i + 3]) }, { "UIOrder", Convert.ToDouble(items[i + 4]) } });
			}
			return tables;
		}

		static Dictionary<string, UnityEngine.Object> Assets(Hashtable tables)
		{
			Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
			foreach (string id in tables.Values.Cast<ArrayList>().SelectMany(t => t.Cast<Hashtable>()).Select(item => (string)item["ID"]))
			{
				UnityEngine.Object asset = id[1] == 'W' ? Player.BuildPrefab(() => Widget<GunController>(id).gameObject) : id[1] == 'V' ? Vehicle() : ScriptableObject.CreateInstance<Outfit>();
				asset.name = id;
				assets[id] = asset;
			}
			return assets;
		}

		// A vehicle: its body, parts and its driver's and shooter's seats, without passengers.
		static VehicleCustomization Vehicle()
		{
			VehicleCustomization customization = ScriptableObject.CreateInstance<VehicleCustomization>();
			customization.m_vehiclePrefab = Player.BuildPrefab(() =>
			{
				GameObject go = Widget<Rigidbody2D>("Vehicle").gameObject;
				go.AddComponent<VehiclePhysics>().m_frontWheelSetups = go.GetComponent<VehiclePhysics>().m_rearWheelSetups = new VehiclePhysics.WheelSetup[0];
				go.AddComponent<BoxCollider2D>();
				go.AddComponent<VehicleInput>();
				go.AddComponent<VehicleDamage>();
				go.AddComponent<VehicleAudio>();
				VehicleController vehicle = go.AddComponent<VehicleController>();
				Seat[] seats = { Widget<Seat>("Driver", vehicle), Widget<Seat>("Shooter", vehicle) };
				Set(seats[1], "m_seatRole", SeatRole.Influencer);
				Set(vehicle, "m_seats", seats);
				return vehicle.gameObject;
			}).GetComponent<VehicleController>();
			return customization;
		}

		// Boots behind the licence check on a device whose bundles are downloaded, with the saved game at this level; prizes, when given,
		// are the card game's prize patterns ("weight:ranks"), as a downloaded game config gives them.
		static void Boot(int level, Hashtable save, string[] prizes, Action<GameObject> globals)
		{
			if (prizes != null)
			{
				Hashtable config = (Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "GameConfig.json")));
				((Hashtable)config["Shop"])["Probs"] = new ArrayList(prizes.Select(p => new Hashtable { { "Weight", double.Parse(p.Split(':')[0]) }, { "Prize", p.Split(':')[1] } }).ToArray());
				FileSystem.CreateDir("Configuration");
				FileSystem.WriteTextFile("Configuration/GameConfig" + Application.version, Json.jsonEncode(config));
			}
			save["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			save["GenuineCheck"] = false;
			save["SharedBundle"] = true;
			save["GameBundle"] = save["MediaBundle"] = new Hashtable { { Game, true } };
			save["CurrentLevel"] = new Hashtable { { Game, (double)level } };
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "savegame"), Json.jsonEncode(save));
			Boot(null, globals);
		}

		// A saved game whose player has these coins, was given the gifts of this many worlds and owns these items.
		static Hashtable Save(int coins, int giftsGiven, params string[] owned)
		{
			return new Hashtable { { "ItemsDelta", new ArrayList(owned) }, { "Coins", new Hashtable { { Game, (double)coins } } },
				{ "ShopsGifts", new Hashtable { { Game, new ArrayList(Enumerable.Repeat(true, giftsGiven).ToArray()) } } } };
		}

		static Hashtable SavedFile()
		{
			return (Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, "savegame")));
		}

		// The menu: its bridge wired to the equipped items, the reward items and a recorder on every shop event; the item selection
		// page (two slots) and the card game as closed panels; buttons that choose a category and open a panel.
		EquippedItem[] m_equipped = new EquippedItem[3];
		PlayerSelectionScreen m_selection;
		RewardScreen m_rewards;
		ShopGame m_shopGame;
		UIActions m_actions;

		void BuildMenu()
		{
			Widget<DynamicSprites>("DynamicSprites");
			m_actions = Widget<UIActions>("UIActions");
			UIEvents bridge = Widget<UIEvents>("UIEvents");
			UIEvents.InventoryEvents inventory = Example.Host.SerializedField<UIEvents.InventoryEvents>(bridge, "inventoryEvents");
			UIEvents.ShopEvents shop = Example.Host.SerializedField<UIEvents.ShopEvents>(bridge, "shopEvents");
			foreach (FieldInfo field in typeof(UIEvents.ShopEvents).GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Hear((UnityEventBase)field.GetValue(shop), field.Name, null);
			}
			UnityEventBase[] equips = { inventory.EquipVehicleEv, inventory.EquipWeaponEv, inventory.EquipOutfitEv };
			for (int i = 0; i < 3; i++)
			{
				m_equipped[i] = Widget<EquippedItem>("Equipped" + i);
				m_equipped[i].txtItem = Label(m_equipped[i], out m_equipped[i].icnItem);
				equips[i].AddPersistentListener(m_equipped[i], new[] { "InitVehicle", "InitWeapon", "InitOutfit" }[i]);
			}

			m_selection = Widget<PlayerSelectionScreen>("Selection");
			m_selection.buttons = new List<GameObject>();
			for (int i = 0; i < 2; i++)
			{
				PlayerSelectionItem slot = Widget<PlayerSelectionItem>("Slot" + i, m_selection);
				slot.itemName = Label(slot, out slot.icnItem);
				slot.itemSelected = Widget<Transform>("Selected", slot).gameObject;
				slot.itemUnlocked = Widget<Transform>("Unlocked", slot).gameObject;
				slot.itemLocked = Widget<Transform>("Locked", slot).gameObject;
				m_selection.buttons.Add(slot.gameObject);
			}
			m_selection.prevButton = Opener("Prev", m_selection, "PrevPage", null).gameObject;
			m_selection.nextButton = Opener("Next", m_selection, "NextPage", null).gameObject;

			m_rewards = Widget<RewardScreen>("Rewards");
			m_rewards.items = new List<RewardItem>();
			UnityEventBase[] rewards = { shop.ItemReward1Ev, shop.ItemReward2Ev, shop.ItemReward3Ev };
			for (int i = 0; i < 3; i++)
			{
				RewardItem item = Widget<RewardItem>("Reward" + i, m_rewards);
				item.itemName = Label(item, out item.icnItem);
				item.itemSelected = Widget<Transform>("Selected", item).gameObject;
				rewards[i].AddPersistentListener(item, "Init");
				m_rewards.items.Add(item);
			}
			shop.ItemsGiftEv.AddPersistentListener(m_rewards.gameObject, "SetActive", true);
			shop.ShowItemsRewardEv.AddPersistentListener(m_rewards.gameObject, "SetActive", true);

			m_shopGame = Widget<ShopGame>("ShopGame");
			Set(m_shopGame, "SpriteX", NewSprite("X"));
			ShopGameItem[] cards = new ShopGameItem[9];
			for (int i = 0; i < 9; i++)
			{
				cards[i] = Widget<ShopGameItem>("Card" + i, m_shopGame);
				cards[i].icnItem = Widget<Image>("Icon", cards[i]);
				Widget<Button>("Button", cards[i]).onClick.AddPersistentListener(m_shopGame, "ItemClick", cards[i]);
				foreach (string match in new[] { "Match1", "Match2", "Match3", "MatchLost", "BadReveal" })
				{
					Hear((UnityEventBase)typeof(ShopGameItem).GetField(match).GetValue(cards[i]), "Card" + i, match);
				}
			}
			Set(m_shopGame, "shopGameItems", cards);
			m_rewards.gameObject.SetActive(false);
			foreach (MonoBehaviour panel in new MonoBehaviour[] { m_selection, m_shopGame })
			{
				panel.gameObject.SetActive(false);
				foreach (string category in new[] { "vehicles", "weapons", "outfits" })
				{
					Opener(panel.name + ":" + category, m_actions, "SetUserSelection", category).onClick.AddPersistentListener(panel.gameObject, "SetActive", true);
				}
			}
		}

		static Text Label(Component widget, out Image icon)
		{
			icon = Widget<Image>("Icon", widget);
			return Widget<Text>("Name", widget);
		}

		static Button Opener(string name, UnityEngine.Object target, string method, string argument)
		{
			Button button = Widget<Button>(name, target as Component);
			Wire(button.onClick, target, method, argument);
			return button;
		}

		static void Hear(UnityEventBase e, string label, string what)
		{
			Recorder recorder = Widget<Recorder>(label);
			recorder.m_label = label;
			Wire(e, recorder, "Hear", what);
		}

		static void Wire(UnityEventBase e, UnityEngine.Object target, string method, string argument)
		{
			if (argument == null)
			{
				e.AddPersistentListener(target, method);
			}
			else
			{
				e.AddPersistentListener(target, method, argument);
			}
		}

		// The map: a shop button a world, whose "Unlocked" state opens its shop.
		static void BuildMap()
		{
			for (int world = 1; world <= 3; world++)
			{
				ShopButton shop = Widget<ShopButton>("Shop" + world);
				shop.world = world;
				ButtonStates states = shop.gameObject.AddComponent<ButtonStates>();
				states.States.Add(new ButtonStates.StateElement { name = "Locked" });
				states.States.Add(new ButtonStates.StateElement { name = "Unlocked" });
				HYUIMacro.Macro open = new HYUIMacro.Macro { name = "Unlocked" };
				open.actions.AddPersistentListener(shop, "OpenShop");
				shop.GetComponent<HYUIMacro>().Macros.Add(open);
			}
		}

		// The game's shops of worlds 1 to 3, as its bundle's config gives them.
		static Hashtable ShopsConfig()
		{
			Func<string, string, Hashtable> gifts = (weapon, vehicle) => new Hashtable { { "Gift1", weapon }, { "Gift2", vehicle } };
			Func<int, Hashtable> prices = price => new Hashtable { { "VehicleAttempt", "" + (price + 200) }, { "WeaponAttempt", "" + price }, { "OutfitAttempt", "" + (price - 150) } };
			return new Hashtable { { "Shops", new Hashtable { { "Gifts", new ArrayList { gifts("UWAW1001", "UVAW1001"), gifts("UWAW2001", "UVAW2001"), gifts("UWAW2003", "CVAW1001") } },
				{ "Prices", new ArrayList { prices(300), prices(400), prices(500) } } } } };
		}

		// Loads the game from the start, as the player does, to its menu and map, with the database on the device: the weapons of world 2
		// are one of rank A, B and D each, for the card game.
		void LoadGame(int level, Hashtable save, Hashtable config = null, string[] prizes = null, Action<GameObject> globals = null)
		{
			Boot(level, save, prizes, globals);
			Hashtable shared = Tables("CVAW1001", 1, "A", 1, 2, "COAW1001", 1, "A", 1, 1, "COAW1002", 1, "B", 1, 2);
			Hashtable unique = Tables("UVAW1001", 1, "A", 1, 1, "UVDW5_" + Game, 5, "D", 1, 3, "UVAW2001", 2, "A", 1, 4, "UWAW1001", 1, "A", 1, 1, "UWDW5_" + Game, 5, "D", 1, 3,
				"UWAW2001", 2, "A", 1, 4, "UWAW2002", 2, "B", 1, 5, "UWAW2003", 2, "D", 1, 6);
			IPlayClipsWrapper sdk = PlayClipsManager.PlayClipsWrapper;
			WriteBundle(sdk.GetSharedChannelName(), "commondb_android", "CommonDatabase", new Hashtable { { "Database", new Hashtable { { "Common", shared } } } }, Assets(shared));
			config = config ?? new Hashtable();
			config["Database"] = new Hashtable { { "Unique", unique } };
			WriteBundle(sdk.GetChannelName(Game), "gamedb_android", "OverrideConfig", config, Assets(unique));
			Player.RegisterScene("MainMenu", BuildMenu);
			Player.RegisterScene(Game + "_ProgressMap", BuildMap);
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			new GameObject("UIActions").AddComponent<UIActions>().LoadDemoGame();
			Assert.True(Player.RunUntil(() => SynoRoRoot.LevelSettings.settings.m_driverOutfit != null, 600));
			Player.RunFrames(2);
		}

		static void Click(string name)
		{
			Player.Click(GameObject.Find(name));
		}

		static string Shown(Component widget)
		{
			return widget.GetComponentInChildren<Text>(true).text + "|" + widget.GetComponentInChildren<Image>(true).sprite?.name;
		}

		// Each slot as shown: hidden, or its name and icon, locked, highlighted.
		string[] Slots()
		{
			return m_selection.buttons.Select(slot => !slot.activeSelf ? "-" : Shown(slot.transform)
				+ (slot.GetComponent<PlayerSelectionItem>().itemLocked.activeSelf ? " locked" : "") + (slot.GetComponent<PlayerSelectionItem>().itemSelected.activeSelf ? " selected" : "")).ToArray();
		}

		static string Equipped(int category)
		{
			LevelSettingsData settings = SynoRoRoot.LevelSettings.settings;
			return new UnityEngine.Object[] { settings.m_vehicleCustomization, settings.m_influencerWeaponPrefab, settings.m_driverOutfit }[category].name;
		}

		[Fact]
		public void ChoosingAnUnlockedVehicleEquipsIt()
		{
			LoadGame(3, Save(0, 1, "CVAW1001"));
			Click("Selection:vehicles");
			// The default vehicle, equipped but not owned, on the second of two pages.
			Assert.Equal("NUVDW5_F0001|UVDW5_F0001T", Shown(m_equipped[0]));
			Assert.Equal(new[] { "NUVDW5_F0001|UVDW5_F0001T locked selected", "NUVAW2001|UVAW2001T locked" }, Slots());
			Assert.True(m_selection.prevButton.activeSelf && !m_selection.nextButton.activeSelf);

			Player.Click(m_selection.prevButton);
			Player.Click(m_selection.buttons[0]);
			Player.Click(m_selection.buttons[1]);
			Player.RunFrames(2);

			Assert.Equal(new[] { "NUVAW1001|UVAW1001T locked", "NCVAW1001|CVAW1001T selected" }, Slots());
			Assert.Equal("NCVAW1001|CVAW1001T", Shown(m_equipped[0]));
			Assert.Equal("CVAW1001", Equipped(0));
			Player.Pause(true);
			Assert.Equal("CVAW1001", ((Hashtable)SavedFile()["Vehicle"])[Game]);
			Assert.Empty(Errors());
		}

		[Fact]
		public void WeaponPagesEndWithAHiddenSlotAndTheDefaultOutfitIsOwned()
		{
			LoadGame(3, Save(0, 1, "UWAW2003", "COAW1002"));
			Click("Selection:weapons");
			// Five weapons in two slots: the default, second, on the first of three pages.
			Assert.Equal(new[] { "NUWAW1001|UWAW1001T locked", "NUWDW5_F0001|UWDW5_F0001T locked selected" }, Slots());
			Assert.True(!m_selection.prevButton.activeSelf && m_selection.nextButton.activeSelf);
			Player.Click(m_selection.nextButton);
			Player.Click(m_selection.nextButton);
			Assert.Equal(new[] { "NUWAW2003|UWAW2003T", "-" }, Slots());
			Assert.True(m_selection.prevButton.activeSelf && !m_selection.nextButton.activeSelf);
			Player.Click(m_selection.buttons[0]);
			Player.RunFrames(2);
			Assert.Equal("UWAW2003", Equipped(1));
			Assert.Equal("NUWAW2003|UWAW2003T", Shown(m_equipped[1]));

			m_selection.gameObject.SetActive(false);
			Click("Selection:outfits");
			Assert.Equal(new[] { "NCOAW1001|COAW1001T selected", "NCOAW1002|COAW1002T" }, Slots());
			Assert.True(!m_selection.prevButton.activeSelf && !m_selection.nextButton.activeSelf);
			Player.Click(m_selection.buttons[1]);
			Player.RunFrames(2);
			Assert.Equal(new[] { "NCOAW1001|COAW1001T", "NCOAW1002|COAW1002T selected" }, Slots());
			Assert.Equal("COAW1002", Equipped(2));
			Assert.Equal("COAW1002", PersistentData.OutfitSelected);
			Assert.Empty(Errors());
		}

		// Reaches a world as the game does after its level before: back to the menu, whose map opens the world's shop by itself.
		void ReachLevel(int level)
		{
			PersistentData.CurrentLevel = level;
			m_actions.LoadMenu();
			Player.RunFrames(10);
		}

		// Opens the card game of world 2's shop for weapons, with the given prize patterns, and taps the cards in order (a card of an
		// ended game does nothing); gives what each tap brought and showed.
		List<string> PlayWeaponsGame(params string[] prizes)
		{
			LoadGame(3, Save(400, 1), ShopsConfig(), prizes);
			ReachLevel(6);
			Click("ShopGame:weapons");
			List<string> taps = new List<string>();
			foreach (ShopGameItem card in m_shopGame.GetComponentsInChildren<ShopGameItem>())
			{
				Recorder.Heard.Clear();
				Player.Click(card.transform.Find("Button").gameObject);
				taps.Add(string.Join(",", Recorder.Heard) + "|" + card.icnItem.sprite?.name);
			}
			return taps;
		}

		string[] Rewards()
		{
			return m_rewards.items.Take(2).Select(item => Shown(item) + (item.itemSelected.activeSelf ? " selected" : "")).ToArray();
		}

		[Fact]
		public void AWonWeaponIsShownAsARewardAndEquippedOnClick()
		{
			PlayWeaponsGame("1:AB");
			Player.RunFrames(90);
			// The gift of world 2 is the weapon equipped.
			Assert.Equal(new[] { "NUWAW2001|UWAW2001T selected", "NUWAW2002|UWAW2002T" }, Rewards());

			Player.Click(m_rewards.items[1].gameObject);
			Player.RunFrames(2);

			Assert.Equal(new[] { "NUWAW2001|UWAW2001T", "NUWAW2002|UWAW2002T selected" }, Rewards());
			Assert.Equal("NUWAW2002|UWAW2002T", Shown(m_equipped[1]));
			Assert.Equal("UWAW2002", Equipped(1));
			Assert.Equal("UWAW2002", PersistentData.WeaponSelected);
			m_rewards.gameObject.SetActive(false);
			Assert.DoesNotContain(m_rewards.items, item => item.itemSelected.activeSelf);
			Assert.Empty(Errors());
		}

		[Fact]
		public void TheWorldsShopOpensByItselfOnceWithItsGiftsAndAnAttemptTakesItsPrice()
		{
			LoadGame(3, Save(400, 1), ShopsConfig());
			Recorder.Heard.Clear();

			ReachLevel(6);

			Assert.Equal(new[] { "ItemReward1Ev=UWAW2001", "ItemReward2Ev=UVAW2001", "UpdateVehiclesPriceEv=600", "UpdateWeaponsPriceEv=400", "UpdateOutfitsPriceEv=250",
				"ButtonVehiclesStateEv=locked", "ButtonWeaponsStateEv=available", "ButtonOutfitsStateEv=available", "ItemsGiftEv", "OpenShopEv" }, Recorder.Heard);
			Assert.True(PersistentData.IsItemUnlocked("UWAW2001") && PersistentData.IsItemUnlocked("UVAW2001"));
			Assert.Equal(new[] { "UVAW2001", "UWAW2001" }, new[] { Equipped(0), Equipped(1) });
			Recorder.Heard.Clear();

			Click("ShopGame:weapons");

			Assert.Equal(new[] { "ButtonVehiclesStateEv=locked", "ButtonWeaponsStateEv=locked", "ButtonOutfitsStateEv=locked" }, Recorder.Heard);
			Assert.Equal(0, PersistentData.Coins);
			Assert.Equal(-400.0, ((Hashtable)SavedFile()["CoinsDelta"])[Game]);
			// Nothing checks the coins again; each game draws one of the shipped prize patterns.
			for (int i = 0; i < 9; i++)
			{
				m_shopGame.gameObject.SetActive(false);
				Click("ShopGame:weapons");
			}
			Assert.Equal(-3600, PersistentData.Coins);

			// Back on the map, the given shop stays closed until tapped.
			Recorder.Heard.Clear();
			ReachLevel(6);
			Assert.Empty(Recorder.Heard);
			Click("Shop2");
			Assert.Equal("OpenShopEv", Recorder.Heard.Last());
			Assert.DoesNotContain("ItemsGiftEv", Recorder.Heard);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AMatchedPairUnlocksItsItemAndTheGameEndsWithTheRewards()
		{
			List<string> taps = PlayWeaponsGame("1:AB");

			// Each tap reveals the tapped card; the game ends on the third loser, offering the won prizes in order, and shows the rest:
			// the two prizes and a third item in pairs, and three losers.
			string all = string.Join(",", taps);
			Assert.All(taps.TakeWhile(t => !t.Contains("ItemReward")), t => Assert.NotEqual('|', t.Last()));
			Assert.EndsWith("ItemReward1Ev=UWAW2001,ItemReward2Ev=UWAW2002|X", taps.Single(t => t.Contains("ItemReward")));
			Assert.Equal(new[] { "UWAW2001T", "UWAW2001T", "UWAW2002T", "UWAW2002T", "UWAW2003T", "UWAW2003T", "X", "X", "X" },
				m_shopGame.GetComponentsInChildren<ShopGameItem>().Select(card => card.icnItem.sprite.name).OrderBy(n => n));
			// Both cards of a matched pair show the match, once each.
			Assert.Equal(new[] { 2, 2, 0, 3, 3 }, new[] { "=Match1", "=Match2", "=Match3", "=BadReveal", "=MatchLost" }.Select(e => all.Split(e).Length - 1));
			Assert.Contains("UWAW2002", ((ArrayList)SavedFile()["ItemsDelta"]).Cast<string>());
			Assert.True(PersistentData.IsItemUnlocked("UWAW2001") && !PersistentData.IsItemUnlocked("UWAW2003"));
			Assert.Equal(new[] { "Item:weapon,A,UWAW2001", "Item:weapon,B,UWAW2002", "Shop_Game:2" }, HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked
				.Where(t => t.Key.StartsWith("Item") || t.Key.StartsWith("Shop")).Select(t => t.Key + ":" + (t.Key == "Item" ? t.Value["type"] + "," + t.Value["rank"] + "," + t.Value["item_name"] : t.Value["num_prizes"])));

			Recorder.Heard.Clear();
			Player.RunFrames(30);
			Assert.Equal(new[] { "GameFinishedEv" }, Recorder.Heard);
			Player.RunFrames(60);
			Assert.Equal(new[] { "GameFinishedEv", "ShowItemsRewardEv" }, Recorder.Heard);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AGameWithNoPrizeEndsOnTheThirdLoserWithGameOver()
		{
			// A pattern of no weight is never drawn.
			List<string> taps = PlayWeaponsGame("0:AB", "1:");
			Player.RunFrames(90);

			string all = string.Join(",", taps);
			Assert.Equal(new[] { 0, 0, 0, 3, 3, 0 }, new[] { "=Match1", "=Match2", "=Match3", "=BadReveal", "=MatchLost", "ItemReward" }.Select(e => all.Split(e).Length - 1));
			Assert.Equal(new[] { "GameFinishedEv", "GameOverEv" }, Recorder.Heard);
			Assert.False(PersistentData.IsItemUnlocked("UWAW2002") || PersistentData.IsItemUnlocked("UWAW2003"));
			Assert.Equal("0", HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked.Single(t => t.Key == "Shop_Game").Value["num_prizes"]);
		}

		[Fact]
		public void ShopsBeyondTheFreeWorldsStayLockedUnlessPremium()
		{
			LoadGame(11, Save(0, 2), ShopsConfig());
			Assert.Equal(new[] { "Unlocked", "Unlocked", "Locked" }, new[] { 1, 2, 3 }.Select(w => GameObject.Find("Shop" + w).GetComponent<ButtonStates>().State));
			Click("Shop3");
			Assert.DoesNotContain("OpenShopEv", Recorder.Heard);

			SynoRoRoot.ConvertToPremium();
			ReachLevel(11);

			Assert.Equal("Unlocked", GameObject.Find("Shop3").GetComponent<ButtonStates>().State);
			Assert.Equal(new[] { "ItemReward1Ev=UWAW2003", "ItemReward2Ev=CVAW1001", "UpdateVehiclesPriceEv=700" }, Recorder.Heard.Take(3));
			Assert.Empty(Errors());
		}

		// The level: its game controller with the item factory, the start, the ground of the layer items land on, and triggers that
		// apply their item drop weights and wake their enemy; the game's settings (its Globals prefab) give the camera and the items:
		// a coin, then fuel.
		GameController m_level;
		List<ActionTriggerController> m_triggers = new List<ActionTriggerController>();

		void PlayLevel(params int[][] weights)
		{
			LoadGame(3, Save(0, 1), globals: go =>
			{
				AppSettings settings = go.GetComponent<AppSettings>();
				settings.m_victoryAndLossConditions = new AppSettings.VictoryAndLossConditions { outOfFuelMaxDuration = 3, flippedOverMaxDuration = 3, flippedOverMaxSpeed = 1 };
				settings.m_gameplayCameraPrefab = Player.BuildPrefab(() =>
				{
					FollowCamera camera = Widget<Camera>("Camera").gameObject.AddComponent<FollowCamera>();
					camera.transform.position = new Vector3(0, 0, -10);
					camera.m_aspectRatioCorrector = Widget<Transform>("Corrector", camera);
					Set(camera, "m_settings", ScriptableObject.CreateInstance<CameraSettings>());
					camera.Settings.zoomNotches = new CameraSettings.ZoomNotch[0];
					return camera.gameObject;
				}).GetComponent<FollowCamera>();
				Set(settings, "m_items", new[] { Item<CoinController>(), Item<FuelController>() });
			});
			WriteBundle(PlayClipsManager.PlayClipsWrapper.GetChannelName(Game), "theme.01_android", "Theme", new Hashtable(), new Dictionary<string, UnityEngine.Object>());
			Player.RegisterScene("Hud", () => Widget<DynamicSprites>("DynamicSprites"));
			Player.RegisterScene(Game + "_Level03", () =>
			{
				Player.SetLayerName(9, "Player Terrain");
				m_level = Widget<GameController>("GameController");
				m_level.m_gravity = Vector2.zero;
				m_level.m_startingPoint = Widget<Transform>("Start");
				Set(Widget<ItemsFactory>("Items", m_level), "m_SpriteItems", new[] { NewSprite("coin"), NewSprite("fuel") });
				BoxCollider2D ground = Widget<BoxCollider2D>("Ground");
				ground.gameObject.layer = 9;
				ground.size = new Vector2(100, 1);
				ground.transform.position = new Vector3(0, -5, 0);
				foreach (int[] itemsWeights in weights)
				{
					EnemyController enemy = Widget<EnemyController>("Enemy");
					enemy.m_healthDefinitionName = "Enemy";
					Widget<Hitable>("Body", enemy);
					enemy.gameObject.SetActive(false);
					ActionTriggerController trigger = Widget<ActionTriggerController>("Trigger");
					trigger.m_prefabsToInstantiate = new ActionTriggerController.EnemiesSpawnSettings[0];
					trigger.m_gameObjectsToEnabled = new[] { enemy.gameObject };
					trigger.m_itemsSettings = ScriptableObject.CreateInstance<DroppableItemsSettings>();
					trigger.m_itemsSettings.itemsSettings = itemsWeights;
					m_triggers.Add(trigger);
				}
			});
			m_actions.StartLevel(3);
			Assert.True(Player.RunUntil(() => m_level?.Camera != null, 300));
		}

		static GameObject Item<T>() where T : ItemController
		{
			return Player.BuildPrefab(() =>
			{
				T item = Widget<T>(typeof(T).Name);
				item.HeightLimitFactor = 0.5f;
				item.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
				Widget<SpriteRenderer>("Sprite", item);
				return item.gameObject;
			});
		}

		// The player's vehicle enters a trigger, whose enemy an animation brings on screen; a bullet kills it, or not, and its last
		// animation ends; gives the item dropped.
		ItemController PassTrigger(int trigger, bool kill)
		{
			m_triggers[trigger].gameObject.SendMessage("OnTriggerEnter2D", m_level.PlayerVehicleController.GetComponent<Collider2D>());
			EnemyController enemy = m_triggers[trigger].m_gameObjectsToEnabled[0].GetComponent<EnemyController>();
			enemy.transform.position = new Vector3(8, -3, 0);
			Player.RunFrames(2);
			if (kill)
			{
				enemy.GetComponentInChildren<Hitable>().TakeHit(100);
			}
			enemy.gameObject.SendMessage("Die", null);
			Player.Frame();
			return UnityEngine.Object.FindObjectsOfType<ItemController>().SingleOrDefault();
		}

		static bool Animated(Component item, string trigger)
		{
			return item.GetComponent<Animator>().GetBool(trigger);
		}

		[Fact]
		public void AKilledEnemyDropsACoinThatFallsAndIsCollected()
		{
			PlayLevel(new[] { 1, 0, 0 });
			ItemController coin = PassTrigger(0, true);

			Assert.Equal("coin", coin.GetComponentInChildren<SpriteRenderer>().sprite.name);
			Assert.Same(m_level.Camera.transform, coin.transform.parent);
			float dropped = coin.transform.position.y;
			// It rises up the screen, then the fall animation brings it down until it lands on the ground.
			Assert.True(Player.RunUntil(() => Animated(coin, "Fall"), 300));
			Assert.True(coin.transform.position.y > dropped + 5);
			Assert.True(Player.RunUntil(() => { coin.transform.position -= new Vector3(0, 0.1f, 0); return Animated(coin, "Stop"); }, 600));
			Assert.InRange(coin.transform.position.y, -3f, -2.7f);
			Assert.Null(coin.transform.parent);

			m_level.PlayerVehicleController.gameObject.SendMessage("OnTriggerEnter2D", coin.GetComponent<Collider2D>());
			coin.gameObject.SendMessage("Die", null);
			Player.Frame();

			Assert.Equal(10, m_level.NumCoinsCollected);
			Assert.True(coin == null);
			Assert.Empty(Errors());
		}

		[Fact]
		public void DropsFollowTheWeightsAndOnlyKilledEnemiesDrop()
		{
			PlayLevel(new[] { 0, 0, 1 }, new[] { 0, 3, 0 }, new[] { 1, 0, 0 });
			Assert.Null(PassTrigger(0, true));
			ItemController fuel = PassTrigger(1, true);
			Assert.Equal("fuel", fuel.GetComponentInChildren<SpriteRenderer>().sprite.name);
			Assert.IsType<FuelController>(fuel);
			UnityEngine.Object.Destroy(fuel.gameObject);
			Player.Frame();
			Assert.Null(PassTrigger(2, false));
			Assert.Empty(Errors());
		}
	}
}
