// Stand-in for the Unity engine's Resources: text assets from the Resources folder beside the running assembly, other assets registered by the host (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, TextAsset> s_loadedText = new Dictionary<string, TextAsset>();

		static Resources()
		{
			Player.OnReset += () =>
			{
				s_registered.Clear();
				s_loadedText.Clear();
			};
		}

		// A path names a file under Resources without its extension, e.g. "Localization/English".
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object registered;
			if (s_registered.TryGetValue(path, out registered) && systemTypeInstance.IsInstanceOfType(registered))
			{
				return registered;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			TextAsset asset;
			if (!s_loadedText.TryGetValue(path, out asset))
			{
				string file = FindFile(path);
				if (file == null)
				{
					return null;
				}
				asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
				s_loadedText[path] = asset;
			}
			return asset;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string folder = Path.GetDirectoryName(full);
			if (!Directory.Exists(folder))
			{
				return null;
			}
			string fileName = Path.GetFileName(full);
			return Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileName(f) == fileName || Path.GetFileNameWithoutExtension(f) == fileName);
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.AllLiveObjects().Where(type.IsInstanceOfType).ToArray();
		}

		// Nothing is held that is not referenced, so the operation is done at once.
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { m_IsDone = true };
		}
	}
}
