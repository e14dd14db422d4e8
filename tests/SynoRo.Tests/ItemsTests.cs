// Items: selection screens, equipped and reward items, the shop and its card game, item drops.
// The item database comes in bundles on the device, as the content server delivers them, and is loaded by the game's own load;
// the menu and map scenes are built as their scenes would be, with the inspector wiring the code relies on.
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
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace SynoRo.Tests
{
	public class ItemsTests : GameTest
	{
		const string Game = "F0001";

		public ItemsTests()
		{
			PersistentDataTests.NewProcess();
			foreach (string name in new[] { "sharedContent", "uniqueContent", "LoadedAssetID", "LoadedAsset" })
			{
				SetStatic(typeof(DB), name, null);
			}
			DB.DBReady = false;
			SetStatic(typeof(UIActions), "inputBlockerCounter", 0);
			Recorder.Heard.Clear();
		}

		public override void Dispose()
		{
			PersistentDataTests.NewProcess();
			DB.DBReady = false;
		}

		// One item of the database: ID, name, world, rank, weight, UI order.
		static Hashtable Item(string id, int world, string rank, int weight, int order)
		{
			return new Hashtable { { "ID", id }, { "Name", "N" + id }, { "World", (double)world }, { "Rank", rank }, { "Weight", (double)weight }, { "UIOrder", (double)order } };
		}

		static Hashtable Tables(Hashtable[] vehicles, Hashtable[] outfits, Hashtable[] weapons)
		{
			return new Hashtable { { "Vehicles", new ArrayList(vehicles) }, { "Outfits", new ArrayList(outfits) }, { "Weapons", new ArrayList(weapons) } };
		}

		// Writes a bundle where the PlayClips SDK keeps a downloaded media, with the items' icons and objects.
		static void WriteBundle(string channel, string media, string textName, Hashtable text, Dictionary<string, UnityEngine.Object> objects)
		{
			string folder = Path.Combine(Application.persistentDataPath, "playclips", channel, media);
			Directory.CreateDirectory(folder);
			Player.WriteAssetBundle(Path.Combine(folder, media), new Dictionary<string, byte[]> { { textName, Encoding.UTF8.GetBytes(Json.jsonEncode(text)) } },
				objects.Keys.Select(id => id + "T").ToArray(), objects.Keys.ToArray());
			foreach (KeyValuePair<string, UnityEngine.Object> obj in objects)
			{
				Player.RegisterBundleObject(media, obj.Key, obj.Value);
			}
		}

		static UnityEngine.Object Asset(string id)
		{
			if (id[1] == 'W')
			{
				return Player.BuildPrefab(() => new GameObject(id).AddComponent<GunController>().gameObject);
			}
			ScriptableObject asset = id[1] == 'V' ? (ScriptableObject)ScriptableObject.CreateInstance<VehicleCustomization>() : ScriptableObject.CreateInstance<Outfit>();
			asset.name = id;
			return asset;
		}

		// The shared and the game's databases on the device: shared items start with 'C'; the game's bundle also carries its config.
		static void WriteDatabase(Hashtable shared, Hashtable unique, Hashtable config)
		{
			IPlayClipsWrapper sdk = PlayClipsManager.PlayClipsWrapper;
			WriteBundle(sdk.GetSharedChannelName(), "commondb_android", "CommonDatabase", new Hashtable { { "Database", new Hashtable { { "Common", shared } } } }, Assets(shared));
			config["Database"] = new Hashtable { { "Unique", unique } };
			WriteBundle(sdk.GetChannelName(Game), "gamedb_android", "OverrideConfig", config, Assets(unique));
		}

		static Dictionary<string, UnityEngine.Object> Assets(Hashtable tables)
		{
			Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
			foreach (ArrayList table in tables.Values)
			{
				foreach (Hashtable item in table)
				{
					assets[(string)item["ID"]] = Asset((string)item["ID"]);
				}
			}
			return assets;
		}

		// Boots behind the licence check on a device whose bundles are downloaded and whose game is at the given level.
		static void BootWithGame(int level, Hashtable save, string prizes)
		{
			if (prizes != null)
			{
				// The card game's prize patterns as a downloaded game config gives them: here one pattern alone.
				string folder = Path.Combine(Application.persistentDataPath, "Configuration");
				Hashtable config = (Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "GameConfig.json")));
				((Hashtable)config["Shop"])["Probs"] = new ArrayList { new Hashtable { { "Weight", 1.0 }, { "Prize", prizes } } };
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, "GameConfig" + Application.version), Json.jsonEncode(config));
			}
			save = save ?? new Hashtable();
			save["DeviceID"] = SystemInfo.deviceUniqueIdentifier;
			save["GenuineCheck"] = false;
			save["SharedBundle"] = true;
			save["GameBundle"] = new Hashtable { { Game, true } };
			save["MediaBundle"] = new Hashtable { { Game, true } };
			save["CurrentLevel"] = new Hashtable { { Game, (double)level } };
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "savegame"), Json.jsonEncode(save));
			Boot();
		}

		// Shared items start with 'C'. The weapons of world 2 are one of rank A, B and D each, for the card game.
		static Hashtable StandardShared()
		{
			return Tables(new[] { Item("CVAW1001", 1, "A", 1, 2) }, new[] { Item("COAW1001", 1, "A", 1, 1), Item("COAW1002", 1, "B", 1, 2) }, new Hashtable[0]);
		}

		static Hashtable StandardUnique()
		{
			return Tables(new[] { Item("UVAW1001", 1, "A", 1, 1), Item("UVDW5_" + Game, 5, "D", 1, 3), Item("UVAW2001", 2, "A", 1, 4) },
				new Hashtable[0],
				new[] { Item("UWAW1001", 1, "A", 1, 1), Item("UWDW5_" + Game, 5, "D", 1, 3), Item("UWAW2001", 2, "A", 1, 4), Item("UWAW2002", 2, "B", 1, 5), Item("UWAW2003", 2, "D", 1, 6) });
		}

		// The game's shops of worlds 1 to 3, as its bundle's config gives them.
		static Hashtable ShopsConfig()
		{
			return new Hashtable { { "Shops", new Hashtable {
				{ "Gifts", new ArrayList { Gifts("UWAW1001", "UVAW1001"), Gifts("UWAW2001", "UVAW2001"), Gifts("UWAW2003", "CVAW1001") } },
				{ "Prices", new ArrayList { Prices("500", "300", "200"), Prices("600", "400", "250"), Prices("700", "500", "300") } } } } };
		}

		static Hashtable Gifts(string weapon, string vehicle)
		{
			return new Hashtable { { "Gift1", weapon }, { "Gift2", vehicle } };
		}

		static Hashtable Prices(string vehicle, string weapon, string outfit)
		{
			return new Hashtable { { "VehicleAttempt", vehicle }, { "WeaponAttempt", weapon }, { "OutfitAttempt", outfit } };
		}

		// The menu scene: its bridge wired to the equipped items, the reward items and a recorder on every shop event; the item
		// selection page (two slots) and the card game as closed panels; buttons that choose a category and open a panel.
		UIEvents m_bridge;
		EquippedItem[] m_equipped;
		PlayerSelectionScreen m_selection;
		RewardScreen m_rewards;
		ShopGame m_shopGame;
		Dictionary<string, Button> m_openers = new Dictionary<string, Button>();

		static T Widget<T>(string name, Component parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform, false);
			}
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		static void Hear(UnityEventBase e, string label, string what = null)
		{
			Recorder recorder = Widget<Recorder>(label);
			recorder.m_label = label;
			if (what == null)
			{
				e.AddPersistentListener(recorder, "Hear");
			}
			else
			{
				e.AddPersistentListener(recorder, "Hear", what);
			}
		}

		void BuildMenu()
		{
			Widget<DynamicSprites>("DynamicSprites");
			UIActions actions = Widget<UIActions>("UIActions");
			m_bridge = Widget<UIEvents>("UIEvents");
			m_openers.Clear();
			UIEvents.InventoryEvents inventory = Example.Host.SerializedField<UIEvents.InventoryEvents>(m_bridge, "inventoryEvents");
			UIEvents.ShopEvents shop = Example.Host.SerializedField<UIEvents.ShopEvents>(m_bridge, "shopEvents");
			foreach (FieldInfo field in typeof(UIEvents.ShopEvents).GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Hear((UnityEventBase)field.GetValue(shop), field.Name);
			}

			m_equipped = new EquippedItem[3];
			string[] inits = { "InitVehicle", "InitWeapon", "InitOutfit" };
			UnityEventBase[] equips = { inventory.EquipVehicleEv, inventory.EquipWeaponEv, inventory.EquipOutfitEv };
			for (int i = 0; i < 3; i++)
			{
				m_equipped[i] = Widget<EquippedItem>("Equipped" + i);
				m_equipped[i].icnItem = Widget<Image>("Icon", m_equipped[i]);
				m_equipped[i].txtItem = Widget<Text>("Name", m_equipped[i]);
				equips[i].AddPersistentListener(m_equipped[i], inits[i]);
			}

			m_selection = Widget<PlayerSelectionScreen>("Selection");
			m_selection.buttons = new List<GameObject>();
			for (int i = 0; i < 2; i++)
			{
				PlayerSelectionItem slot = Widget<PlayerSelectionItem>("Slot" + i, m_selection);
				slot.itemSelected = Widget<Transform>("Selected", slot).gameObject;
				slot.itemUnlocked = Widget<Transform>("Unlocked", slot).gameObject;
				slot.itemLocked = Widget<Transform>("Locked", slot).gameObject;
				slot.icnItem = Widget<Image>("Icon", slot);
				slot.itemName = Widget<Text>("Name", slot);
				m_selection.buttons.Add(slot.gameObject);
			}
			m_selection.prevButton = Widget<Button>("Prev", m_selection).gameObject;
			m_selection.prevButton.GetComponent<Button>().onClick.AddPersistentListener(m_selection, "PrevPage");
			m_selection.nextButton = Widget<Button>("Next", m_selection).gameObject;
			m_selection.nextButton.GetComponent<Button>().onClick.AddPersistentListener(m_selection, "NextPage");
			m_selection.gameObject.SetActive(false);

			m_rewards = Widget<RewardScreen>("Rewards");
			m_rewards.items = new List<RewardItem>();
			UnityEventBase[] rewards = { shop.ItemReward1Ev, shop.ItemReward2Ev, shop.ItemReward3Ev };
			for (int i = 0; i < 3; i++)
			{
				RewardItem item = Widget<RewardItem>("Reward" + i, m_rewards);
				item.itemSelected = Widget<Transform>("Selected", item).gameObject;
				item.icnItem = Widget<Image>("Icon", item);
				item.itemName = Widget<Text>("Name", item);
				rewards[i].AddPersistentListener(item, "Init");
				m_rewards.items.Add(item);
			}
			shop.ItemsGiftEv.AddPersistentListener(m_rewards.gameObject, "SetActive", true);
			shop.ShowItemsRewardEv.AddPersistentListener(m_rewards.gameObject, "SetActive", true);
			m_rewards.gameObject.SetActive(false);

			m_shopGame = Widget<ShopGame>("ShopGame");
			Sprite x = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			x.name = "X";
			Set(m_shopGame, "SpriteX", x);
			ShopGameItem[] cards = new ShopGameItem[9];
			for (int i = 0; i < 9; i++)
			{
				cards[i] = Widget<ShopGameItem>("Card" + i, m_shopGame);
				cards[i].icnItem = Widget<Image>("Icon", cards[i]);
				Button button = Widget<Button>("Button", cards[i]);
				button.onClick.AddPersistentListener(m_shopGame, "ItemClick", cards[i]);
				foreach (string match in new[] { "Match1", "Match2", "Match3", "MatchLost", "BadReveal" })
				{
					Hear((UnityEventBase)cards[i].GetType().GetField(match).GetValue(cards[i]), "Card" + i, match);
				}
			}
			Set(m_shopGame, "shopGameItems", cards);
			m_shopGame.gameObject.SetActive(false);

			foreach (string category in new[] { "vehicles", "weapons", "outfits" })
			{
				foreach (GameObject panel in new[] { m_selection.gameObject, m_shopGame.gameObject })
				{
					Button opener = Widget<Button>(panel.name + ":" + category);
					opener.onClick.AddPersistentListener(actions, "SetUserSelection", category);
					opener.onClick.AddPersistentListener(panel, "SetActive", true);
					m_openers[opener.name] = opener;
				}
			}
		}

		// The map: a shop button a world, each a button whose "Unlocked" state opens its shop.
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

		// Loads the game as the player starts it, to its menu and map, with the standard database on the device.
		void LoadGame(int level, Hashtable save = null, Hashtable config = null, string prizes = null)
		{
			BootWithGame(level, save, prizes);
			WriteDatabase(StandardShared(), StandardUnique(), config ?? new Hashtable());
			Player.RegisterScene("MainMenu", BuildMenu);
			Player.RegisterScene(Game + "_ProgressMap", BuildMap);
			Player.SetInternetReachability(NetworkReachability.NotReachable);
			new GameObject("UIActions").AddComponent<UIActions>().LoadDemoGame();
			Assert.True(Player.RunUntil(() => SynoRoRoot.LevelSettings.settings.m_driverOutfit != null, 600));
			Player.RunFrames(2);
		}

		static string Shown(Component widget)
		{
			return widget.GetComponentInChildren<Text>(true).text + "|" + widget.GetComponentInChildren<Image>(true).sprite?.name;
		}

		static UnityEngine.Object Loaded(string id)
		{
			return DB.GetAssetByID(id);
		}

		// A saved game whose player owns these items, has these coins and was given the gifts of these worlds.
		static Hashtable Save(int coins, int giftsGiven, params string[] owned)
		{
			return new Hashtable { { "ItemsDelta", new ArrayList(owned) }, { "Coins", new Hashtable { { Game, (double)coins } } },
				{ "ShopsGifts", new Hashtable { { Game, new ArrayList(Enumerable.Repeat((object)true, giftsGiven).ToList()) } } } };
		}

		// Each slot as shown: hidden, or its name and icon, locked, highlighted.
		string[] Slots()
		{
			return m_selection.buttons.Select(slot => !slot.activeSelf ? "-" : Shown(slot.transform)
				+ (slot.GetComponent<PlayerSelectionItem>().itemLocked.activeSelf ? " locked" : "")
				+ (slot.GetComponent<PlayerSelectionItem>().itemSelected.activeSelf ? " selected" : "")).ToArray();
		}

		static Hashtable SavedFile()
		{
			Player.Pause(true);
			Player.Pause(false);
			return (Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, "savegame")));
		}

		[Fact]
		public void ChoosingAnUnlockedVehicleEquipsIt()
		{
			LoadGame(3, Save(0, 1, "CVAW1001"));
			Player.Click(m_openers["Selection:vehicles"].gameObject);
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
			Assert.Equal("CVAW1001", SynoRoRoot.LevelSettings.settings.m_vehicleCustomization.name);
			Assert.Equal("CVAW1001", ((Hashtable)SavedFile()["Vehicle"])[Game]);
			Assert.Empty(Errors());
		}

		// Reaches world 2 as the game does after level 5: back to the menu, whose map opens the world's shop by itself.
		void ReachWorld2()
		{
			PersistentData.CurrentLevel = 6;
			GameObject.Find("UIActions").GetComponent<UIActions>().LoadMenu();
			Player.RunFrames(10);
		}

		// Taps the cards in order until the game ends (tapping a card of an ended game does nothing); gives what each tap brought.
		List<string> PlayCards()
		{
			List<string> taps = new List<string>();
			for (int i = 0; i < 9; i++)
			{
				Recorder.Heard.Clear();
				Player.Click(m_shopGame.transform.GetChild(i).Find("Button").gameObject);
				taps.Add(string.Join(",", Recorder.Heard) + "|" + m_shopGame.transform.GetChild(i).GetComponent<ShopGameItem>().icnItem.sprite?.name);
			}
			return taps;
		}

		string[] Rewards()
		{
			return m_rewards.items.Take(2).Select(item => Shown(item) + (item.itemSelected.activeSelf ? " selected" : "")).ToArray();
		}

		// Opens the card game of world 2's shop for weapons, with the given prize pattern, and plays it to its end.
		List<string> PlayWeaponsGame(string prizes)
		{
			LoadGame(3, Save(400, 1), ShopsConfig(), prizes);
			ReachWorld2();
			Player.Click(m_openers["ShopGame:weapons"].gameObject);
			Recorder.Heard.Clear();
			return PlayCards();
		}

		[Fact]
		public void AWonWeaponIsShownAsARewardAndEquippedOnClick()
		{
			PlayWeaponsGame("AB");
			Player.RunFrames(90);
			// The gift of world 2 is the weapon equipped.
			Assert.Equal(new[] { "NUWAW2001|UWAW2001T selected", "NUWAW2002|UWAW2002T" }, Rewards());

			Player.Click(m_rewards.items[1].gameObject);
			Player.RunFrames(2);

			Assert.Equal(new[] { "NUWAW2001|UWAW2001T", "NUWAW2002|UWAW2002T selected" }, Rewards());
			Assert.Equal("NUWAW2002|UWAW2002T", Shown(m_equipped[1]));
			Assert.Equal("UWAW2002", SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab.name);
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

			ReachWorld2();

			Assert.Equal(new[] { "ItemReward1Ev=UWAW2001", "ItemReward2Ev=UVAW2001", "UpdateVehiclesPriceEv=600", "UpdateWeaponsPriceEv=400", "UpdateOutfitsPriceEv=250",
				"ButtonVehiclesStateEv=locked", "ButtonWeaponsStateEv=available", "ButtonOutfitsStateEv=available", "ItemsGiftEv", "OpenShopEv" }, Recorder.Heard);
			Assert.True(PersistentData.IsItemUnlocked("UWAW2001") && PersistentData.IsItemUnlocked("UVAW2001"));
			Assert.Equal(new[] { "UVAW2001", "UWAW2001" }, new[] { SynoRoRoot.LevelSettings.settings.m_vehicleCustomization.name, SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab.name });
			Recorder.Heard.Clear();

			Player.Click(m_openers["ShopGame:weapons"].gameObject);

			Assert.Equal(new[] { "ButtonVehiclesStateEv=locked", "ButtonWeaponsStateEv=locked", "ButtonOutfitsStateEv=locked" }, Recorder.Heard);
			Assert.Equal(0, PersistentData.Coins);
			Hashtable saved = (Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, "savegame")));
			Assert.Equal(-400.0, ((Hashtable)saved["CoinsDelta"])[Game]);

			// Back on the map, the given shop stays closed until tapped.
			Recorder.Heard.Clear();
			ReachWorld2();
			Assert.Empty(Recorder.Heard);
			Player.Click(GameObject.Find("Shop2"));
			Assert.Equal("OpenShopEv", Recorder.Heard.Last());
			Assert.DoesNotContain("ItemsGiftEv", Recorder.Heard);
			Assert.Empty(Errors());
		}

		[Fact]
		public void AMatchedPairUnlocksItsItemAndTheGameEndsWithTheRewards()
		{
			List<string> taps = PlayWeaponsGame("AB");

			// Each tap reveals the tapped card; the game ends on the third loser, offering the won prizes in order, and shows the rest:
			// the two prizes and a third item in pairs, and three losers.
			string all = string.Join(",", taps);
			Assert.All(taps.TakeWhile(t => !t.Contains("ItemReward")), t => Assert.NotEqual('|', t.Last()));
			Assert.EndsWith("ItemReward1Ev=UWAW2001,ItemReward2Ev=UWAW2002|X", taps.Single(t => t.Contains("ItemReward")));
			Assert.Equal(new[] { "UWAW2001T", "UWAW2001T", "UWAW2002T", "UWAW2002T", "UWAW2003T", "UWAW2003T", "X", "X", "X" },
				m_shopGame.GetComponentsInChildren<ShopGameItem>().Select(card => card.icnItem.sprite.name).OrderBy(n => n));
			// Both cards of a matched pair show the match, once each.
			Assert.Equal(new[] { 2, 2, 0, 3, 3 }, new[] { "=Match1", "=Match2", "=Match3", "=BadReveal", "=MatchLost" }.Select(e => all.Split(e).Length - 1));
			Assert.Contains("UWAW2002", ((ArrayList)((Hashtable)Json.jsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, "savegame"))))["ItemsDelta"]).Cast<string>());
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
			List<string> taps = PlayWeaponsGame("");
			Player.RunFrames(90);

			Assert.Equal(3, taps.Count(t => t.Contains("BadReveal")));
			Assert.DoesNotContain(taps, t => t.Contains("Match1") || t.Contains("Match2") || t.Contains("Match3") || t.Contains("ItemReward"));
			Assert.Contains(taps, t => t.Contains("MatchLost"));
			Assert.Equal(new[] { "GameFinishedEv", "GameOverEv" }, Recorder.Heard.Where(h => h.EndsWith("Ev")));
			Assert.False(PersistentData.IsItemUnlocked("UWAW2002") || PersistentData.IsItemUnlocked("UWAW2003"));
			Assert.Equal("0", HYRoot.Instance.GetComponent<omniata.OmniataComponent>().Tracked.Single(t => t.Key == "Shop_Game").Value["num_prizes"]);
		}

		[Fact]
		public void ShopsBeyondTheFreeWorldsStayLockedUnlessPremium()
		{
			LoadGame(11, Save(0, 2), ShopsConfig());
			Assert.Equal(new[] { "Unlocked", "Unlocked", "Locked" }, new[] { 1, 2, 3 }.Select(w => GameObject.Find("Shop" + w).GetComponent<ButtonStates>().State));
			Assert.DoesNotContain("OpenShopEv", Recorder.Heard);
			Player.Click(GameObject.Find("Shop3"));
			Assert.DoesNotContain("OpenShopEv", Recorder.Heard);

			SynoRoRoot.ConvertToPremium();
			GameObject.Find("UIActions").GetComponent<UIActions>().LoadMenu();
			Player.RunFrames(10);

			Assert.Equal("Unlocked", GameObject.Find("Shop3").GetComponent<ButtonStates>().State);
			Assert.Equal(new[] { "ItemReward1Ev=UWAW2003", "ItemReward2Ev=CVAW1001", "UpdateVehiclesPriceEv=700" }, Recorder.Heard.Take(3));
			Assert.Empty(Errors());
		}

		[Fact]
		public void WeaponPagesEndWithAHiddenSlotAndTheDefaultOutfitIsOwned()
		{
			LoadGame(3, Save(0, 1, "UWAW2003", "COAW1002"));
			Player.Click(m_openers["Selection:weapons"].gameObject);
			// Five weapons in two slots: the default, second, on the first of three pages.
			Assert.Equal(new[] { "NUWAW1001|UWAW1001T locked", "NUWDW5_F0001|UWDW5_F0001T locked selected" }, Slots());
			Assert.True(!m_selection.prevButton.activeSelf && m_selection.nextButton.activeSelf);
			Player.Click(m_selection.nextButton);
			Player.Click(m_selection.nextButton);
			Assert.Equal(new[] { "NUWAW2003|UWAW2003T", "-" }, Slots());
			Assert.True(m_selection.prevButton.activeSelf && !m_selection.nextButton.activeSelf);
			Player.Click(m_selection.buttons[0]);
			Player.RunFrames(2);
			Assert.Equal("UWAW2003", SynoRoRoot.LevelSettings.settings.m_influencerWeaponPrefab.name);
			Assert.Equal("NUWAW2003|UWAW2003T", Shown(m_equipped[1]));

			m_selection.gameObject.SetActive(false);
			Player.Click(m_openers["Selection:outfits"].gameObject);
			Assert.Equal(new[] { "NCOAW1001|COAW1001T selected", "NCOAW1002|COAW1002T" }, Slots());
			Assert.True(!m_selection.prevButton.activeSelf && !m_selection.nextButton.activeSelf);
			Player.Click(m_selection.buttons[1]);
			Player.RunFrames(2);
			Assert.Equal(new[] { "NCOAW1001|COAW1001T", "NCOAW1002|COAW1002T selected" }, Slots());
			Assert.Equal("COAW1002", SynoRoRoot.LevelSettings.settings.m_driverOutfit.name);
			Assert.Equal("COAW1002", PersistentData.OutfitSelected);
			Assert.Empty(Errors());
		}
	}
}
