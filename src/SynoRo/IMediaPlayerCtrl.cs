using System;
using UnityEngine;

/// <summary>
/// Base of the clip players that PlayClipsManager creates per platform. Outside any namespace,
/// as VideoCopyTexture and Easy Movie Texture's MediaPlayerCtrl name it.
/// </summary>
public abstract class IMediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		END,
		PLAYING,
		PAUSED,
		STOPPED,
		ERROR
	}

	public event Action OnEnd;

	public abstract bool isPlayingClip();

	public abstract void Load(string path);

	protected void RaiseOnEnd()
	{
		if (OnEnd != null)
		{
			OnEnd();
		}
	}
}
