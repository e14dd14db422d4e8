/*
 * Each frame, while the source player is paused or playing, puts its video texture on this
 * object's MeshRenderer material, assigning only when the texture differs.
 */
using UnityEngine;

public class VideoCopyTexture : MonoBehaviour {
    public MediaPlayerCtrl m_srcVideo;
        
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if (m_srcVideo != null) {
            if (m_srcVideo.GetCurrentState() == IMediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED ||
                m_srcVideo.GetCurrentState() == IMediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) {
                
                if (m_srcVideo.GetVideoTexture() != null) {
                    // Comparing first skips redundant assignments; .material returns this
                    // renderer's own material instance.
                    if (transform.GetComponent<MeshRenderer>().material.mainTexture != m_srcVideo.GetVideoTexture()) {
                        transform.GetComponent<MeshRenderer>().material.mainTexture = m_srcVideo.GetVideoTexture();
                    }
                }
            }

        }

	}
}
