// Host API of the engine stand-in: the device's settings, the game's packaged assets, and what the device was asked to show (not engine API).
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Player
	{
		public static void SetSystemLanguage(SystemLanguage language)
		{
			Application.s_systemLanguage = language;
		}

		public static void SetInternetReachability(NetworkReachability reachability)
		{
			Application.s_internetReachability = reachability;
		}

		// Whether the player's sign-in to the device's game service succeeds (by default it does).
		public static void SetSignInSucceeds(bool succeeds)
		{
			SocialPlatforms.LocalUser.s_signInSucceeds = succeeds;
		}

		public static IReadOnlyList<string> OpenedUrls
		{
			get { return Application.s_openedUrls; }
		}

		public static IReadOnlyList<string> MoviesPlayed
		{
			get { return Handheld.s_moviesPlayed; }
		}

		// What Resources.Load(path, type) gives for an asset that is no text file (prefabs, ScriptableObjects).
		public static void RegisterResource(string path, Object obj)
		{
			Resources.s_registered[path] = obj;
		}

		// The object an object asset of a bundle stands for; assetName as written in the bundle or its file name.
		public static void RegisterBundleObject(string bundleName, string assetName, Object obj)
		{
			Dictionary<string, Object> objects;
			if (!AssetBundle.s_hostObjects.TryGetValue(bundleName, out objects))
			{
				objects = new Dictionary<string, Object>();
				AssetBundle.s_hostObjects[bundleName] = objects;
			}
			objects[assetName] = obj;
		}

		// Writes a bundle file in the stand-in's format (see AssetBundle.cs); its bundle name is the file name.
		public static void WriteAssetBundle(string path, IDictionary<string, byte[]> textAssets, string[] spriteNames = null, string[] objectNames = null, string[] scenePaths = null)
		{
			AssetBundle.Write(path, textAssets ?? new Dictionary<string, byte[]>(), spriteNames ?? new string[0], objectNames ?? new string[0], scenePaths ?? new string[0]);
		}
	}
}
