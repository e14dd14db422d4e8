// Stand-in for Easy Movie Texture's MediaPlayerCtrl (a player that renders a video into a texture),
// on the project's IMediaPlayerCtrl base. No video is decoded: a loaded clip shows a blank texture, plays
// through the next frame's updates and ends after them.
using UnityEngine;

public class MediaPlayerCtrl : IMediaPlayerCtrl
{
	MEDIAPLAYER_STATE m_state = MEDIAPLAYER_STATE.NOT_READY;
	Texture2D m_videoTexture;
	float m_loadTime;

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return m_state;
	}

	public Texture2D GetVideoTexture()
	{
		return m_videoTexture;
	}

	public override bool isPlayingClip()
	{
		return m_state == MEDIAPLAYER_STATE.PLAYING;
	}

	public override void Load(string path)
	{
		if (m_videoTexture == null)
		{
			m_videoTexture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
		}
		m_state = MEDIAPLAYER_STATE.PLAYING;
		m_loadTime = Time.unscaledTime;
	}

	void LateUpdate()
	{
		if (m_state == MEDIAPLAYER_STATE.PLAYING && Time.unscaledTime > m_loadTime)
		{
			m_state = MEDIAPLAYER_STATE.END;
			RaiseOnEnd();
		}
	}
}
