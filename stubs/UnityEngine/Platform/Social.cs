// Stand-in for the Unity engine's Social API and UnityEngine.SocialPlatforms (GameCenter included): sign-in ends at once, and succeeds unless the host
// says otherwise (engine API used by src/; not the engine's code).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser
		{
			get { return LocalUser.Current; }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope
	{
		AllTime
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	internal sealed class LocalUser : ILocalUser
	{
		internal static LocalUser Current = new LocalUser();
		internal static bool s_signInSucceeds = true;

		static LocalUser()
		{
			Player.OnReset += () =>
			{
				Current = new LocalUser();
				s_signInSucceeds = true;
			};
		}

		public bool authenticated { get; private set; }

		public string id
		{
			get { return "stand-in-player"; }
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = s_signInSucceeds;
			callback(s_signInSucceeds);
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public ILocalUser localUser
		{
			get { return LocalUser.Current; }
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			callback(true);
		}

		public static void ShowLeaderboardUI(string leaderboardID, TimeScope timeScope)
		{
		}
	}
}
