// Stand-in for the Google Play Games plugin's PlayGamesPlatform and the leaderboard service behind it:
// every report succeeds and is kept in ReportedScores; shown leaderboards are kept in ShownLeaderboards.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;

		public static PlayGamesPlatform Instance { get; private set; }

		public readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();
		public readonly List<string> ShownLeaderboards = new List<string>();

		public static void Activate()
		{
			Instance = new PlayGamesPlatform();
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			ReportedScores.Add(new KeyValuePair<string, long>(board, score));
			if (DebugLogEnabled)
			{
				Debug.Log("[Play Games] score " + score + " reported to " + board);
			}
			callback(true);
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			ShownLeaderboards.Add(leaderboardId);
			if (DebugLogEnabled)
			{
				Debug.Log("[Play Games] leaderboard " + leaderboardId + " shown");
			}
		}
	}
}
