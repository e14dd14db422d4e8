using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FENVEVEX
{
	/// <summary>
	/// Config class supports initialization. We can define a float a string or a map and call it within a method i.e 'Config.GetFloat("somePrefix", "someKey")'.
	///
	/// The keys are searched in this sequence:
	/// 
	/// 1) We can call the 'SetOverrideValues' method with a table holding the desired keys. The valid keys wiil 
	/// depend on the developer. This is the most flexible level for loading configuration values.
	/// 
	/// 2) During runtime i.e in the 'Start' method  we can call the 'SetDefaultValue' method with explicit key values as shown bellow:
	///		Config.SetDefaultValue("Config", "Directory", "Configuration");
	/// 
	/// 3) We have the key values of the General, Game and App config files.
	/// 
	/// It is important that the 'StaticInit' method of the Config class is called before using any related config method.
	/// </summary>
	public static class Config
	{
		private static Hashtable overrideConfig; //access to key/values loaded from string encoded overriding files
		private static Dictionary<string, Dictionary<string, object>> defaultConfig; //runtime losded key/values
		private static Hashtable generalConfig; //access to key/values loaded from string encoded General files
		private static Hashtable gameConfig; //access to key/values loaded from string encoded Game files
		private static Hashtable appConfig; //access to key/values loaded from string encoded App files
		public static string platformString;

		// Called by root config to initialize the config container
		public static void StaticInit()
		{
			overrideConfig = new Hashtable();
			defaultConfig = new Dictionary<string, Dictionary<string, object>>();

			// Create Configuration dir
			FileSystem.CreateDir("Configuration");

			// Loading encoded configuration values
			SetDefaultValue("Config", "Directory", "Configuration");
			LoadGeneralConfigFile();
			LoadGameConfigFile();
			LoadAppConfigFile();
			SetPlatformString();
		}
		
		
		public static void LoadGeneralConfigFile()
		{
			// The Config/Directory value must already be set, because LoadConfigFile builds its
			// path from it.
			generalConfig = LoadConfigFile("/GeneralConfig");
		}
		
		/// <summary>
		/// Loads game config files
		/// </summary>
		public static void LoadGameConfigFile()
		{
			gameConfig = LoadConfigFile("/GameConfig");
		}
		/// <summary>
		/// Load appconfig files
		/// </summary>
		public static void LoadAppConfigFile()
		{
			appConfig = LoadConfigFile("/AppConfig");
		}

		// Loads an entire config file
		public static Hashtable LoadConfigFile(string filename)
		{
			string path = GetString("Config", "Directory") + filename;
			// A file saved with the app version added to its name takes priority over the bundled
			// resource.
			string pathVersion = path + Application.version;

			Hashtable configFile = null;
			string text;
			bool successful = false;

			//search side by side with app version
			if (FileSystem.Exist(pathVersion) && FileSystem.ReadTextFile(pathVersion, out text))
			{
				configFile = Json.jsonDecode(text) as Hashtable;
				successful = Json.lastDecodeSuccessful();
			}

			// If no version found loads file from resources
			if (!successful && FileSystem.ReadResourcesTextFile(path, out text))
			{
				configFile = Json.jsonDecode(text) as Hashtable;
				successful = Json.lastDecodeSuccessful();
			}

			// Some files wrap their settings as {"content":[ {...} ]}; only the first element is
			// kept.
			if (configFile["content"] != null)
			{
				ArrayList contentContainer = configFile["content"] as ArrayList;
				configFile = contentContainer[0] as Hashtable;
			}

			return configFile;
		}

		// Sets the the container for overriding key/value pairs (the most flexible step)
		public static void SetOverrideValues(Hashtable config)
		{
			overrideConfig = config;
		}

		// Dynamically add key/value pairs to the key/value container
		public static void SetDefaultValue(string prefix, string key, object value)
		{
			Dictionary<string, object> container = null;
			// Each prefix gets its own dictionary the first time it is used; values that are set
			// again replace the earlier ones.
			if (!defaultConfig.TryGetValue(prefix, out container))
			{
				container = new Dictionary<string, object>();
				defaultConfig.Add(prefix, container);
			}
			container[key] = value;
		}

		// The getters via key prefix /key (this is the sequence of the search)
		public static int GetInt(string prefix, string key)
		{
			// The stored value must be a string; a number decoded from JSON would make this cast
			// throw.
			return Int32.Parse((string)findObject(prefix, key));
		}

		public static float GetFloat(string prefix, string key)
		{
			// float.Parse follows the current culture, so "1.5" may fail on devices that use a
			// comma for decimals.
			return float.Parse((string)findObject(prefix, key));
		}

		public static string GetString(string prefix, string key)
		{
			return (string)findObject(prefix, key);
		}

		public static bool GetBool(string prefix, string key)
		{
			return Boolean.Parse((string)findObject(prefix, key));
		}

		public static object GetObject(string prefix, string key)
		{
			return findObject(prefix, key);
		}

		// Generic read object
		private static object findObject(string prefix, string key)
		{
			// Looks in this order: override, runtime defaults, General, Game, App; the first
			// non-null value found is returned.
			object obj = null;

			// Check overriding values
			Hashtable container = (Hashtable)overrideConfig[prefix];
			if (container != null)
			{
				obj = container[key];
				if (obj != null)
				{
					return obj;
				}
			}

			// Check run time values
			Dictionary<string, object> containerFound = null;
			// A runtime default that is set to null still counts as found and ends the search.
			if (defaultConfig.TryGetValue(prefix, out containerFound) && containerFound.TryGetValue(key, out obj))
			{
				return obj;
			}

			// Check general config file
			container = (Hashtable)generalConfig[prefix];
			if (container != null)
			{
				obj = container[key];
				if (obj != null)
				{
					return obj;
				}
			}

			// Check game config file
			container = (Hashtable)gameConfig[prefix];
			if (container != null)
			{
				obj = container[key];
				if (obj != null)
				{
					return obj;
				}
			}

			// Check app config file
			container = (Hashtable)appConfig[prefix];
			if (container != null)
			{
				obj = container[key];
				if (obj != null)
				{
					return obj;
				}
			}


			// Null here means the key was not found at any level.
			return obj;
		}

		public static string GetBundlePath()
		{
			DirectoryInfo rootDir = new DirectoryInfo(Application.dataPath);
			// Points to Builds/Bundles beside the project's Assets folder.
			return rootDir.Parent.FullName + Path.DirectorySeparatorChar + "Builds" + Path.DirectorySeparatorChar + "Bundles";
		}

		private static void SetPlatformString()
		{
			// The result reads like "AndroidShipping" or "EditorTesting"; HYBackEnd uses it as the
			// prefix for BackendUrl.
			platformString = Application.platform.ToString();
			if (platformString.Contains("Editor"))
			{
				platformString = "Editor";
			}
			// IsTestBuild comes from HYRoot.Awake, so this must run after that.
			if (HYRoot.IsTestBuild)
			{
				platformString += "Testing";
			}
			else
			{
				platformString += "Shipping";
			}
		}
	}
}
