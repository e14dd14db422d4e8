// Stand-in for Easy Movie Texture's MediaPlayerCtrl (a player that renders a video into a texture),
// on the project's IMediaPlayerCtrl base. No video is decoded: a loaded clip shows a blank texture and
// ends on the next frame.
using UnityEngine;

public class MediaPlayerCtrl : IMediaPlayerCtrl
{
	MEDIAPLAYER_STATE m_state = MEDIAPLAYER_STATE.NOT_READY;
	Texture2D m_videoTexture;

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
	}

	void Update()
	{
		if (m_state == MEDIAPLAYER_STATE.PLAYING)
		{
			m_state = MEDIAPLAYER_STATE.END;
			RaiseOnEnd();
		}
	}
}
