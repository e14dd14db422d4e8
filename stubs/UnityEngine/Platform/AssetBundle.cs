// Stand-in for the Unity engine's AssetBundle and AssetBundleRequest, reading bundles in the stand-in's own file format (engine API used by src/; not the engine's code).
//
// Bundle file (little-endian, strings as BinaryWriter writes them: 7-bit length, then UTF-8):
//   "SRAB"                 4 bytes
//   int32 contentLength    bytes of content that follow; anything after them (AssetBundleHeader's footer) is ignored
//   content:
//     string bundleName
//     int32 sceneCount,  sceneCount x string scenePath
//     int32 assetCount,  assetCount x { string assetName, byte kind (0 text, 1 sprite, 2 object), for text: int32 length, bytes }
// Sprites come back as blank placeholders; object assets are the ones the host registered with Player.RegisterBundleObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal const string Magic = "SRAB";
		internal const byte TextKind = 0;
		internal const byte SpriteKind = 1;
		internal const byte ObjectKind = 2;

		class Entry
		{
			public string name;
			public byte kind;
			public byte[] data;
			public Object loaded;
		}

		internal static readonly Dictionary<string, Dictionary<string, Object>> s_hostObjects = new Dictionary<string, Dictionary<string, Object>>();
		static readonly Dictionary<string, AssetBundle> s_loaded = new Dictionary<string, AssetBundle>();

		readonly string m_bundleName;
		readonly string[] m_scenePaths;
		readonly List<Entry> m_entries = new List<Entry>();

		static AssetBundle()
		{
			Player.OnReset += () =>
			{
				s_hostObjects.Clear();
				s_loaded.Clear();
			};
		}

		AssetBundle(BinaryReader reader)
		{
			m_bundleName = reader.ReadString();
			name = m_bundleName;
			m_scenePaths = new string[reader.ReadInt32()];
			for (int i = 0; i < m_scenePaths.Length; i++)
			{
				m_scenePaths[i] = reader.ReadString();
			}
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Entry entry = new Entry { name = reader.ReadString(), kind = reader.ReadByte() };
				if (entry.kind == TextKind)
				{
					entry.data = reader.ReadBytes(reader.ReadInt32());
				}
				m_entries.Add(entry);
			}
		}

		// What the engine does with the downloaded data of a WWW; null (and an error logged) when it is no bundle.
		internal static AssetBundle FromBytes(byte[] data, string url)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(data));
			if (data.Length < 8 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != Magic)
			{
				Debug.LogError("Failed to read data for the AssetBundle '" + url + "'.");
				return null;
			}
			reader = new BinaryReader(new MemoryStream(data, 8, reader.ReadInt32()));
			AssetBundle bundle = new AssetBundle(reader);
			if (s_loaded.ContainsKey(bundle.m_bundleName))
			{
				Debug.LogError("The AssetBundle '" + url + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			s_loaded[bundle.m_bundleName] = bundle;
			return bundle;
		}

		// An asset is named by its path as built (e.g. "assets/bundles/ui/uibackground_left.png"), or by its file name with or without extension.
		static bool Matches(string query, string assetName)
		{
			return string.Equals(query, assetName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(query, Path.GetFileName(assetName), StringComparison.OrdinalIgnoreCase)
				|| string.Equals(query, Path.GetFileNameWithoutExtension(assetName), StringComparison.OrdinalIgnoreCase);
		}

		Entry Find(string assetName)
		{
			return m_entries.FirstOrDefault(e => Matches(assetName, e.name));
		}

		Object Asset(Entry entry)
		{
			if (entry.loaded == null)
			{
				string shortName = Path.GetFileNameWithoutExtension(entry.name);
				if (entry.kind == TextKind)
				{
					entry.loaded = new TextAsset(shortName, entry.data);
				}
				else if (entry.kind == SpriteKind)
				{
					Sprite sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f);
					sprite.name = shortName;
					entry.loaded = sprite;
				}
				else
				{
					Dictionary<string, Object> objects;
					if (s_hostObjects.TryGetValue(m_bundleName, out objects))
					{
						entry.loaded = objects.Where(o => Matches(o.Key, entry.name)).Select(o => o.Value).FirstOrDefault();
					}
					if (entry.loaded == null)
					{
						Debug.LogWarning("Asset '" + entry.name + "' of AssetBundle '" + m_bundleName + "' has no object registered by the host.");
					}
				}
			}
			return entry.loaded;
		}

		Object Load(string assetName, Type type)
		{
			Entry entry = Find(assetName);
			Object asset = entry == null ? null : Asset(entry);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		public string[] GetAllAssetNames()
		{
			return m_entries.Select(e => e.name.ToLowerInvariant()).ToArray();
		}

		public string[] GetAllScenePaths()
		{
			return (string[])m_scenePaths.Clone();
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)Load(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return new AssetBundleRequest(Load(name, typeof(T)));
		}

		// A placeholder sprite is its own only sub-asset; other assets have none beside themselves.
		public Object[] LoadAssetWithSubAssets(string name, Type type)
		{
			Object asset = Load(name, type);
			return asset == null ? new Object[0] : new Object[] { asset };
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name)
		{
			return new AssetBundleRequest(Load(name, typeof(Object)));
		}

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			Object[] assets = m_entries.Select(Asset).ToArray();
			return new AssetBundleRequest(assets.FirstOrDefault());
		}

		// The host's objects are not the bundle's to destroy; the assets it made are.
		public void Unload(bool unloadAllLoadedObjects)
		{
			s_loaded.Remove(m_bundleName);
			foreach (Entry entry in m_entries)
			{
				if (unloadAllLoadedObjects && entry.kind != ObjectKind && entry.loaded != null)
				{
					DestroyImmediate(entry.loaded);
				}
				entry.loaded = null;
			}
			DestroyImmediate(this);
		}

		internal static void Write(string path, IDictionary<string, byte[]> textAssets, string[] spriteNames, string[] objectNames, string[] scenePaths)
		{
			MemoryStream content = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(content);
			writer.Write(Path.GetFileName(path));
			writer.Write(scenePaths.Length);
			foreach (string scene in scenePaths)
			{
				writer.Write(scene);
			}
			writer.Write(textAssets.Count + spriteNames.Length + objectNames.Length);
			foreach (KeyValuePair<string, byte[]> text in textAssets)
			{
				writer.Write(text.Key);
				writer.Write(TextKind);
				writer.Write(text.Value.Length);
				writer.Write(text.Value);
			}
			foreach (string sprite in spriteNames)
			{
				writer.Write(sprite);
				writer.Write(SpriteKind);
			}
			foreach (string obj in objectNames)
			{
				writer.Write(obj);
				writer.Write(ObjectKind);
			}
			writer.Flush();
			using (BinaryWriter file = new BinaryWriter(File.Create(path)))
			{
				file.Write(Encoding.ASCII.GetBytes(Magic));
				file.Write((int)content.Length);
				file.Write(content.ToArray());
			}
		}
	}

	// Loads finish at once here, so the request is done when it is made.
	public class AssetBundleRequest : AsyncOperation
	{
		readonly Object m_asset;

		internal AssetBundleRequest(Object asset)
		{
			m_asset = asset;
			m_IsDone = true;
		}

		public Object asset
		{
			get { return m_asset; }
		}
	}
}
