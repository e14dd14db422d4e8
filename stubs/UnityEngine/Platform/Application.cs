// Stand-in for the Unity engine's Application and its enums, as the Android player answers (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer,
		Android
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		Arabic,
		Chinese,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Portuguese,
		Russian,
		Spanish
	}

	public static class Application
	{
		internal static string s_root;
		internal static string s_persistentDataPath;
		internal static string s_version;
		internal static SystemLanguage s_systemLanguage;
		internal static NetworkReachability s_internetReachability;
		internal static readonly List<string> s_openedUrls = new List<string>();

		static Application()
		{
			Player.OnReset += ResetState;
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(s_root, true);
			ResetState();
		}

		static void ResetState()
		{
			if (s_root != null)
			{
				Directory.Delete(s_root, true);
			}
			// On the device, persistentDataPath stays the same from launch to launch. Here each
			// reset makes a new empty folder under the temp path. That folder is deleted on the
			// next reset and at process exit.
			s_root = Path.Combine(Path.GetTempPath(), "synoro-device", Guid.NewGuid().ToString("N"));
			s_persistentDataPath = Path.Combine(s_root, "files");
			Directory.CreateDirectory(s_persistentDataPath);
			s_version = "1.0";
			s_systemLanguage = SystemLanguage.English;
			s_internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			s_openedUrls.Clear();
			targetFrameRate = -1;
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		// The Play Store licence check of the engine: this device always refuses it.
		public static bool genuine
		{
			get { return false; }
		}

		public static string persistentDataPath
		{
			get { return s_persistentDataPath; }
		}

		// On the device this is the installed package file.
		public static string dataPath
		{
			get { return Path.Combine(s_root, "base.apk"); }
		}

		public static string version
		{
			get { return s_version; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return s_systemLanguage; }
		}

		public static NetworkReachability internetReachability
		{
			get { return s_internetReachability; }
		}

		public static int targetFrameRate { get; set; }

		public static void OpenURL(string url)
		{
			// This only records the URL for Player.OpenedUrls. Unity opens it.
			s_openedUrls.Add(url);
		}
	}
}
