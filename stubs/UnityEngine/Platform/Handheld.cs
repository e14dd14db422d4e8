// Stand-in for the Unity engine's Handheld: full-screen movies are recorded for the host, not shown (engine API used by src/; not the engine's code).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Handheld
	{
		internal static readonly List<string> s_moviesPlayed = new List<string>();

		static Handheld()
		{
			Player.OnReset += s_moviesPlayed.Clear;
		}

		// On the device the call returns when the movie has ended.
		public static bool PlayFullScreenMovie(string path)
		{
			s_moviesPlayed.Add(path);
			return true;
		}
	}
}
