// Stand-in for the Unity engine's SystemInfo, describing the simulated Android device (engine API used by src/; not the engine's code).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// Stable for a machine, in the 32 hex digits form the Android player gives.
		static readonly string s_deviceUniqueIdentifier = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();

		public static string deviceUniqueIdentifier
		{
			get { return s_deviceUniqueIdentifier; }
		}

		public static string deviceModel
		{
			get { return "Stand-in Android Device"; }
		}

		public static string operatingSystem
		{
			get { return "Android OS 7.1.2 / API-25"; }
		}
	}
}
