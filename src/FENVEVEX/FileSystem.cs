using System.IO;
using UnityEngine;

namespace FENVEVEX
{
	/// <summary>
	/// Files of the app. Relative names live under Application.persistentDataPath; the External
	/// and Binary calls take full paths.
	/// </summary>
	public static class FileSystem
	{
		public static void CreateDir(string name)
		{
			Directory.CreateDirectory(GetFullPath(name));
		}

		public static bool Exist(string name)
		{
			return File.Exists(GetFullPath(name));
		}

		public static bool ReadTextFile(string name, out string text)
		{
			return ReadExternalTextFile(GetFullPath(name), out text);
		}

		public static void WriteTextFile(string name, string text)
		{
			File.WriteAllText(GetFullPath(name), text);
		}

		// Reads a TextAsset bundled in Resources; the name is given without its extension.
		public static bool ReadResourcesTextFile(string name, out string text)
		{
			TextAsset asset = Resources.Load(name, typeof(TextAsset)) as TextAsset;
			text = asset != null ? asset.text : null;
			return asset != null;
		}

		// False when the file cannot be written, so the caller can go on without it.
		public static bool WriteBinaryFile(string fullPath, byte[] bytes)
		{
			try
			{
				File.WriteAllBytes(fullPath, bytes);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (System.UnauthorizedAccessException)
			{
				return false;
			}
		}

		public static bool ReadExternalTextFile(string fullPath, out string text)
		{
			text = null;
			if (!File.Exists(fullPath))
			{
				return false;
			}
			text = File.ReadAllText(fullPath);
			return true;
		}

		private static string GetFullPath(string name)
		{
			return Path.Combine(Application.persistentDataPath, name);
		}
	}
}
