using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// Plays a clip through the device's full screen movie player. The game is held while the
	/// movie plays, so the first Update after Load is the end of the clip.
	/// </summary>
	public class HYMediaPlayerCtrliOS : IMediaPlayerCtrl
	{
		private bool m_playing;

		public override bool isPlayingClip()
		{
			return m_playing;
		}

		public override void Load(string path)
		{
			m_playing = true;
			Handheld.PlayFullScreenMovie(path);
		}

		void Update()
		{
			if (m_playing)
			{
				m_playing = false;
				RaiseOnEnd();
			}
		}
	}
}
