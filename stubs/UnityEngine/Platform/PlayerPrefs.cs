// Stand-in for the Unity engine's PlayerPrefs, kept in a file under Application.persistentDataPath (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
		static string s_loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		// Values are read again whenever the data folder changed (a new one comes with Player.Reset).
		static Dictionary<string, object> Values
		{
			get
			{
				if (s_loadedFrom != FilePath)
				{
					s_loadedFrom = FilePath;
					s_values.Clear();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							string[] parts = line.Split('\t');
							string value = Uri.UnescapeDataString(parts[2]);
							s_values[Uri.UnescapeDataString(parts[1])] = parts[0] == "i" ? (object)int.Parse(value, CultureInfo.InvariantCulture) : value;
						}
					}
				}
				return s_values;
			}
		}

		static void Write(string key, object value)
		{
			Values[key] = value;
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in s_values)
			{
				text.Append(pair.Value is int ? "i" : "s").Append('\t')
					.Append(Uri.EscapeDataString(pair.Key)).Append('\t')
					.Append(Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
			}
			// Unity writes preferences to disk on PlayerPrefs.Save or at quit. Here every set
			// rewrites the whole file at once.
			File.WriteAllText(FilePath, text.ToString());
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Write(key, value);
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Write(key, value);
		}
	}
}
