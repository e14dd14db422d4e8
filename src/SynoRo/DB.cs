/*
 * Loads item databases from two asset bundles: a shared one loaded once and a game-specific one
 * replaced on each LoadGameDB call. JSON text assets in the bundles become Tables of Items keyed
 * by ID. These are merged per type into lists sorted by UIOrder and split by world into shop
 * lists. An ID's first letter picks the bundle and table it comes from. The game loader and the
 * two asset-loading coroutines take turns through one named CoLock, and DBReady stays false while
 * a game load runs.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Text;

using System.Collections;
using System.Collections.Generic;

namespace SynoRo
{
    public static class DB
    {
        public static readonly char[] RANK_LIST = new char[] { 'A', 'B', 'C', 'D' };
        /// <summary>
        /// Type strings by position: vehicles, outfits, weapons; each Table stamps its items with
        /// one of them.
        /// </summary>
        public static readonly string[] ITEM_TYPE = new string[] { "vehicle", "outfit", "weapon" };

        /// <summary>
        /// Rebuilt after each game load from the shared and unique tables of one type, in UIOrder
        /// order.
        /// </summary>
        public static List<Item> VehiclesIndex = new List<Item>();
        public static List<Item> OutfitsIndex = new List<Item>();
        public static List<Item> WeaponsIndex = new List<Item>();

        /// <summary>
        /// Keyed by world 1 to 6; each list keeps the UIOrder order of the index it is built from.
        /// </summary>
        public static Dictionary<int, List<Item>> ShopVehicles = new Dictionary<int, List<Item>>();
        public static Dictionary<int, List<Item>> ShopOutfits = new Dictionary<int, List<Item>>();
        public static Dictionary<int, List<Item>> ShopWeapons = new Dictionary<int, List<Item>>();

        /// <summary>
        /// Filled once, by the first LoadGameDB call through LoadShared.
        /// </summary>
        public static Table SharedVehicles;
        public static Table SharedOutfits;
        public static Table SharedWeapons;

        /// <summary>
        /// Replaced on every LoadGameDB call with the selected game's items.
        /// </summary>
        public static Table UniqueVehicles;
        public static Table UniqueOutfits;
        public static Table UniqueWeapons;


        // Local loading
        static AssetBundle sharedContent = null;
        /// <summary>
        /// Kept loaded so later asset loads can read from them; the unique bundle is unloaded and
        /// replaced on each game load.
        /// </summary>
        static AssetBundle uniqueContent = null;

        /// <summary>
        /// Lock name shared by LoadGameDB, LoadAssetByID and LoadAssetImage.
        /// </summary>
        static string DBLOAD_LOCK = "DBLOAD_LOCK";

        /// <summary>
        /// Cleared at the start of LoadGameDB and set only after tables, indexes and shop lists
        /// have all been rebuilt.
        /// </summary>
        public static bool DBReady = false;

        #region Unity Management
        public static void StaticInit()
        {
        }

        /// <summary>
        /// Runs only inside LoadGameDB while it holds the lock. The footer revision is read from
        /// the file before the bundle loads, then the Database.Common section of the CommonDatabase
        /// text asset fills the three shared tables.
        /// </summary>
        static IEnumerator LoadShared()
        {
            string Url = "file://" + PlayClipsManager.GetSharedBDPath();

            CompareRevision(PlayClipsManager.GetSharedBDPath());

            WWW www = new WWW(Url);
            yield return www;
            sharedContent = www.assetBundle;

            TextAsset configText = sharedContent.LoadAsset<TextAsset>("CommonDatabase");
            FENVEVEX.JSonObject jso = new FENVEVEX.JSonObject(FENVEVEX.Json.jsonDecode(configText.text) as Hashtable);

            FENVEVEX.JSonObject root;

            root = jso.GetJSO("Database").GetJSO("Common");

            SharedVehicles = new Table(root.GetJSA("Vehicles"), ITEM_TYPE[0]);
            SharedOutfits = new Table(root.GetJSA("Outfits"), ITEM_TYPE[1]);
            SharedWeapons = new Table(root.GetJSA("Weapons"), ITEM_TYPE[2]);

        }

        public static IEnumerator LoadGameDB(string gameID)
        {
            DBReady = false;
            // Waits for and holds the DB lock, so the bundles are not swapped under a running asset
            // load and asset loads wait until the bundles and tables are consistent.
            while (!FENVEVEX.CoLock.GetLock(DBLOAD_LOCK))
            {
                yield return null;
            }

            // The shared bundle loads only on the first call, while this call holds the lock.
            if (DB.sharedContent == null)
            {
                yield return FENVEVEX.HYRoot.StartCo(LoadShared());
            }

            // Unload(true) also destroys objects already loaded from the previous game's bundle.
            if (DB.uniqueContent != null)
            {
                uniqueContent.Unload(true);
                uniqueContent = null;
            }

            // The full bundle is always loaded first, because its OverrideConfig supplies the
            // configuration values in both branches below.
            string Url = "file://" + PlayClipsManager.GetFullBDPath();

            WWW www = new WWW(Url);
            yield return www;

            uniqueContent = www.assetBundle;
            TextAsset configText = uniqueContent.LoadAsset<TextAsset>("OverrideConfig");
            Hashtable config = FENVEVEX.Json.jsonDecode(configText.text) as Hashtable;

            Hashtable data = null;
            FENVEVEX.JSonObject root = null;

            configText = null;

            // A full game takes its items from Database.Unique in that config. Otherwise the full
            // bundle is unloaded keeping its loaded objects, and the lite bundle's Database
            // section supplies the items while the config still comes from the full bundle.
            if (SynoRoRoot.IsFullGame)
            {
                data = (((config["Database"]) as Hashtable)["Unique"]) as Hashtable;
                root = new FENVEVEX.JSonObject(data);
            }
            else
            {
                uniqueContent.Unload(false);

                Url = "file://" + PlayClipsManager.GetLiteBDPath();

                CompareRevision(PlayClipsManager.GetLiteBDPath());
                www = new WWW(Url);

                yield return www;

                uniqueContent = www.assetBundle;
                configText = www.assetBundle.LoadAsset<TextAsset>("OverrideConfig");

                Hashtable temp = FENVEVEX.Json.jsonDecode(configText.text) as Hashtable;

                data = temp["Database"] as Hashtable;
                root = new FENVEVEX.JSonObject(data);
            }

            UniqueVehicles = new Table(root.GetJSA("Vehicles"), ITEM_TYPE[0]);
            UniqueOutfits = new Table(root.GetJSA("Outfits"), ITEM_TYPE[1]);
            UniqueWeapons = new Table(root.GetJSA("Weapons"), ITEM_TYPE[2]);

            // With the Database section removed, only the remaining keys of the full bundle's
            // config are applied as override values.
            config.Remove("Database");
            FENVEVEX.Config.SetOverrideValues(config);

            Resources.UnloadUnusedAssets();
            // Indexes must be built before the shop collections, which read them.
            GenerateIndexes();
            GenerateShopCollections();

            FENVEVEX.CoLock.ReleaseLock(DBLOAD_LOCK);

            DBReady = true;
        }
        #endregion

        #region Database Indexes
        /// <summary>
        /// Clearing first keeps repeated game loads from piling up items.
        /// </summary>
        static void GenerateIndexes()
        {
            VehiclesIndex.Clear();
            OutfitsIndex.Clear();
            WeaponsIndex.Clear();

            GenerateIndexes(SharedVehicles, UniqueVehicles, VehiclesIndex);
            GenerateIndexes(SharedOutfits, UniqueOutfits, OutfitsIndex);
            GenerateIndexes(SharedWeapons, UniqueWeapons, WeaponsIndex);
        }

        /// <summary>
        /// Shared items go in before unique ones, and the unique table may be null. List.Sort is
        /// not stable, so items with equal UIOrder can end up in any order.
        /// </summary>
        static void GenerateIndexes(Table sharedTable, Table uniqueTable, List<Item> index)
        {
            foreach (Item item in sharedTable.data.Values)
            {
                index.Add(item);
            }

            if (uniqueTable != null)
            {
                foreach (Item item in uniqueTable.data.Values)
                {
                    index.Add(item);
                }
            }

            index.Sort((Item i1, Item i2) =>
            {
                // Ascending by UIOrder: for UIOrder 5 and 2 the result is 3, positive, so the
                // first item goes after the second.
                return i1.UIOrder - i2.UIOrder;
            });
        }

        /// <summary>
        /// Shop lists are recreated for worlds 1 to 6 on each call; an item whose world is outside
        /// that range has no list and throws KeyNotFoundException.
        /// </summary>
        static void GenerateShopCollections()
        {
            for (int i = 1; i <= 6; i++)
            {
                ShopVehicles[i] = new List<Item>();
                ShopOutfits[i] = new List<Item>();
                ShopWeapons[i] = new List<Item>();
            }

            foreach (Item item in VehiclesIndex)
            {
                ShopVehicles[item.world].Add(item);
            }

            foreach (Item item in OutfitsIndex)
            {
                ShopOutfits[item.world].Add(item);
            }

            foreach (Item item in WeaponsIndex)
            {
                ShopWeapons[item.world].Add(item);
            }
        }
        #endregion

        #region SynoRo DB
        public class Item
        {
            public string ID;
            public string name;
            public int world;
            public int weight;
            public char rank;
            public int UIOrder;
            public string type;

            public Item(FENVEVEX.JSonObject js, string type)
            {
                ID = js.GetString("ID");
                name = js.GetString("Name");
                world = js.GetInt("World");
                // Only the first character of Rank is kept, so an empty Rank string throws.
                rank = js.GetString("Rank")[0];
                weight = js.GetInt("Weight");
                UIOrder = js.GetInt("UIOrder");
                this.type = type;
            }
        }

        public class Table
        {
            public Dictionary<string, Item> data;

            /// <summary>
            /// Dictionary.Add throws if two entries in one array share an ID.
            /// </summary>
            public Table(FENVEVEX.JSonArray jsa, string itemsType)
            {
                data = new Dictionary<string, Item>();

                for (int i = 0; i < jsa.Count(); ++i)
                {
                    DB.Item newItem = new Item(jsa.GetJSO(i), itemsType);
                    data.Add(newItem.ID, newItem);
                }
            }

            /// <summary>
            /// Throws KeyNotFoundException for an ID that is not in this table.
            /// </summary>
            public Item this[string s]
            {
                get { return data[s]; }
            }

        }


        public static Item GetItemFromVehicles(string ID)
        {
            return SelectItemFromTables(ID, SharedVehicles, UniqueVehicles);
        }

        public static Item GetItemFromOutfits(string ID)
        {
            return SelectItemFromTables(ID, SharedOutfits, UniqueOutfits);
        }

        public static Item GetItemFromWeapons(string ID)
        {
            return SelectItemFromTables(ID, SharedWeapons, UniqueWeapons);
        }

        /// <summary>
        /// Only the ID's first letter picks the table and the other table is never searched, so a
        /// 'C' ID missing from the shared table throws even if the unique table has it.
        /// </summary>
        static Item SelectItemFromTables(
            string ID,
            Table sharedTable,
            Table uniqueTable)
        {
            return IsSharedItem(ID) ? sharedTable[ID] : uniqueTable[ID];
        }
        #endregion

        #region Assets Load

        /// <summary>
        /// A single-slot cache: only the asset from the last completed LoadAssetByID is kept.
        /// </summary>
        static string LoadedAssetID;
        static UnityEngine.Object LoadedAsset;

        /// <summary>
        /// Waits for the lock so the bundles are not changed under it, and loads the asset with its
        /// sub-assets asynchronously. It then stores the main asset in the cache slot for
        /// GetAssetByID.
        /// </summary>
        public static IEnumerator LoadAssetByID(string ID)
        {
            while (!FENVEVEX.CoLock.GetLock(DBLOAD_LOCK))
            {
                yield return null;
            }

            AssetBundleRequest abr;

            if (IsSharedItem(ID))
            {
                abr = sharedContent.LoadAssetWithSubAssetsAsync(ID);
            }
            else
            {
                abr = uniqueContent.LoadAssetWithSubAssetsAsync(ID);
            }

            yield return abr;

            LoadedAssetID = ID;
            LoadedAsset = abr.asset;

            FENVEVEX.CoLock.ReleaseLock(DBLOAD_LOCK);
        }

        public static bool IsUnlocked(string ID)
        {
            return PersistentData.IsItemUnlocked(ID);
        }

        public static void Unlock(string ID)
        {
            PersistentData.UnlockItem(ID);
        }

        /// <summary>
        /// Null unless the last completed LoadAssetByID was for this exact ID.
        /// </summary>
        public static UnityEngine.Object GetAssetByID(string ID)
        {
            if (ID == LoadedAssetID)
            {
                return LoadedAsset;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns at once; the sprite appears on img when the coroutine finishes.
        /// </summary>
        public static void SetAssetImage(string ID, Image img)
        {
            FENVEVEX.HYRoot.StartCo(LoadAssetImage(ID, img));
        }

        public static IEnumerator LoadAssetImage(string ID, Image img)
        {
            while (!FENVEVEX.CoLock.GetLock(DBLOAD_LOCK))
            {
                yield return null;
            }

            // For example, item "C12" looks up sprite "C12T", and the unchanged first letter still
            // sends it to the shared bundle.
            ID = GetImageID(ID);

            AssetBundleRequest abr;

            if (IsSharedItem(ID))
            {
                abr = sharedContent.LoadAssetAsync<Sprite>(ID);
            }
            else
            {
                abr = uniqueContent.LoadAssetAsync<Sprite>(ID);
            }

            yield return abr;

            img.sprite = abr.asset as Sprite;

            FENVEVEX.CoLock.ReleaseLock(DBLOAD_LOCK);
        }

        /// <summary>
        /// Loads synchronously and does not wait for the lock, unlike LoadAssetImage.
        /// </summary>
        public static Sprite GetAssetSprite(string ID)
        {
            ID = GetImageID(ID);

            Sprite img;

            if (IsSharedItem(ID))
            {
                img = sharedContent.LoadAsset<Sprite>(ID);
            }
            else
            {
                img = uniqueContent.LoadAsset<Sprite>(ID);
            }

            return img;
        }

        /// <summary>
        /// Shared when the first character is 'C'; an empty ID throws.
        /// </summary>
        static bool IsSharedItem(string ID)
        {
            return ID[0] == 'C';
        }

        static string GetImageID(string itemID)
        {
            return itemID + "T";
        }

        #endregion

        #region Versioning
        /// <summary>
        /// Reads the CRC, version and revision from the bundle footer; the first existing file read
        /// is always recorded, since dbVersion starts null.
        /// </summary>
        public static void CompareRevision(string path)
        {
            // A missing bundle is left to the load that follows, which handles it.
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            string version;
            uint revision;
            uint crc = AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision);
            // The newest revision among the bundles read is the one reported.
            if (dbVersion == null || revision > dbRevision)
            {
                dbCrc = crc;
                dbVersion = version;
                dbRevision = revision;
            }
        }

        /// <summary>
        /// Values of the newest revision seen so far; nothing here resets them.
        /// </summary>
        public static uint dbCrc;
        public static string dbVersion;
        public static uint dbRevision;

        #endregion
    }
}
