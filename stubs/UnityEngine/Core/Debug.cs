// Stand-in for the Unity engine's Debug and LogType: prints to the console and keeps the entries for the host (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		internal static readonly List<Player.LogEntry> s_Entries = new List<Player.LogEntry>();

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args));
		}

		internal static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.ToString());
		}

		private static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			s_Entries.Add(new Player.LogEntry(type, text));
			if (type == LogType.Log)
			{
				Console.WriteLine(text);
			}
			else
			{
				Console.WriteLine(type + ": " + text);
			}
		}
	}
}
