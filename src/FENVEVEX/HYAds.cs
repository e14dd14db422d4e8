/*
 * Keeps one ad network and tracks whether a rewarded video and an interstitial are loaded.
 * StaticInit must run first: it builds the network object and starts DownloadContent. That loop
 * keeps requesting whichever kind is not ready until both are, and holds a named CoLock so a
 * second loop cannot start. The show coroutines consume a ready flag, wait for the network's
 * result callback, stamp the show time and restart the download loop. All state is static and
 * shared between the coroutines and the network callbacks.
 */
using System.Collections;
using UnityEngine;

namespace FENVEVEX {
	
	public static class HYAds
	{
		public enum ShowResult
		{
			Failed,
			Skipped,
			Finished
		}

		private const string DOWNLOADCONTENT_LOCK = "HYADS_DownloadContent";

		private static bool videoReady;
		private static bool interstitialReady;
		/// <summary>
		/// new ShowResult() is the enum's zero value, Failed.
		/// </summary>
		private static ShowResult videoResult = new ShowResult();
		private static float lastTimeAdShowed;

		private static HYAdsBase myAdNetwork;

		public static void StaticInit() {
			myAdNetwork = new HYAdsFyber();
			HYRoot.StartCo(DownloadContent());
		}

		private static IEnumerator DownloadContent()
		{
			// Another loop holds the lock, so this call just ends; the running loop re-requests
			// any cleared flag on its next pass.
			if(!CoLock.GetLock(DOWNLOADCONTENT_LOCK))
			{
				yield break;
			}

			int pending;
			do
			{
				// One loop pass ends when every kind it requested has reported; the loop then
				// repeats until both kinds are ready.
				pending = 0;

				if (!videoReady) {
					pending++;
					// Callbacks may run synchronously (HYAdsBase's do), bringing pending back to
					// zero before the wait below starts.
					myAdNetwork.DownloadVideos((bool bOk) =>
					{
						videoReady = bOk;
						pending--;
					});
				}
				if (!interstitialReady) {
					pending++;
					myAdNetwork.DownloadInterstitials((bool bOk) =>
                    {
						interstitialReady = bOk;
						pending--;
					});
				}
				while(pending > 0)
				{
					yield return new WaitForSeconds(1.0f);
				}
			}
			while(!videoReady || !interstitialReady);

			CoLock.ReleaseLock(DOWNLOADCONTENT_LOCK);
		}

		static public IEnumerator CoShowVideo() {
			if (videoReady) {
				// Cleared before showing, so a second call during playback skips straight to
				// restarting the download.
				videoReady = false;
				bool bFinish = false;
				// VideoResult reads Failed while the ad is still playing.
				videoResult = ShowResult.Failed;

				myAdNetwork.ShowVideo((ShowResult res) =>
	                {
						videoResult = res;
						bFinish = true;
					});
				while(!bFinish) {
					yield return null;
				}
				// Real time since startup is not scaled by Time.timeScale.
				lastTimeAdShowed = Time.realtimeSinceStartup;
			}
			HYRoot.StartCo(DownloadContent());
		}

		static public IEnumerator CoShowInterstitial() {
			if (interstitialReady) {
				interstitialReady = false;
				bool bFinish = false;

				// The interstitial's result is ignored; only its completion matters.
				myAdNetwork.ShowInterstitial((ShowResult res) =>
	                {
						bFinish = true;
					});
				while(!bFinish) {
					yield return null;
				}
				lastTimeAdShowed = Time.realtimeSinceStartup;
			}
			HYRoot.StartCo(DownloadContent());
		}

		static public bool VideoReady {
			get { return videoReady; }
		}

		static public bool InterstitialReady {
			get { return interstitialReady; }
		}

		static public ShowResult VideoResult {
			get { return videoResult; }
		}

		static public float LastTimeAdShowed {
			get { return lastTimeAdShowed; }
		}
	}

	public class HYAdsBase {

		public delegate void ReadyDelegate(bool bReady);

		public delegate void ResultDelegate(HYAds.ShowResult res);
		
		virtual public void DownloadVideos(ReadyDelegate rd) {
			rd(true);
		}
		virtual public void DownloadInterstitials(ReadyDelegate rd) {
			rd(true);
		}

		virtual public void ShowVideo(ResultDelegate rd) {
			HYRoot.StartCo(ShowPlaceholderAd(rd));
		}
		virtual public void ShowInterstitial(ResultDelegate rd) {
			HYRoot.StartCo(ShowPlaceholderAd(rd));
		}

		/// <summary>
		/// Reuses the HYAdsPH already on HYRoot's object or adds one, waits for a button press,
		/// then maps bSkipped to Skipped or Finished.
		/// </summary>
		private IEnumerator ShowPlaceholderAd(ResultDelegate rd) {
			var ph = HYRoot.Instance.GetComponent<FENVEVEX.HYAdsPH>();
			if (ph == null) {
				ph = HYRoot.Instance.gameObject.AddComponent<FENVEVEX.HYAdsPH>();
			}
			yield return HYRoot.StartCo(ph.ShowFakeAd());
			rd(ph.bSkipped ? HYAds.ShowResult.Skipped : HYAds.ShowResult.Finished);
		}

	};
}
