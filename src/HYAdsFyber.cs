using UnityEngine;
using SponsorPay;

/// <summary>
/// Fyber-backed network: each request stores its callback and the matching SDK event calls it once
/// and clears it.
/// </summary>
public class HYAdsFyber : FENVEVEX.HYAdsBase {

	ResultDelegate ShowVideoCB = null;
	ResultDelegate ShowInterstitialCB = null;
	ReadyDelegate DownloadVideoCB = null;
	ReadyDelegate DownloadInterstitialCB = null;
	SponsorPayPlugin fyber;
		
	public HYAdsFyber() {

		GameObject go = new GameObject();
		go.AddComponent<SponsorPayPluginMonoBehaviour>();
		// Parented under the root object so the SDK's MonoBehaviour has the same lifetime as it.
		go.transform.parent = FENVEVEX.HYRoot.Instance.transform;

		fyber = SponsorPayPluginMonoBehaviour.PluginInstance;
		
		// App id and secret come from the per-platform config.
		string appId = FENVEVEX.Config.GetString(FENVEVEX.Config.platformString, "FyberAppId");
		string secret = FENVEVEX.Config.GetString(FENVEVEX.Config.platformString, "FyberSecret");
		
		//Configure the logging
		if (FENVEVEX.HYRoot.IsTestBuild) {
			fyber.EnableLogging(true);
			fyber.SetLogLevel(SPLogLevel.Error);
		}
		
		//Register for the events received from our native code
		fyber.OnNativeExceptionReceived += OnNativeExceptionReceivedFromSDK;
		fyber.OnBrandEngageRequestResponseReceived += OnSPBrandEngageResponseReceived;
		fyber.OnBrandEngageRequestErrorReceived += OnSPBrandEngageErrorReceived;
		fyber.OnBrandEngageResultReceived += OnMBEResultReceived;

		fyber.OnInterstitialRequestResponseReceived += OnSPInterstitialResponseReceived;
		fyber.OnInterstitialRequestErrorReceived += OnSPInterstitialErrorReceived;
		fyber.OnInterstitialStatusCloseReceived += OnSPInterstitialStatusCloseReceived;
		fyber.OnInterstitialStatusErrorReceived += OnSPInterstitialStatusErrorReceived;

		//Initialize the SponsorPayPlugin in the native library
		fyber.Start(appId, FENVEVEX.HYRoot.LocalUniqueId, secret);
	}

	override public void DownloadVideos(ReadyDelegate rd) {
		// A second request before the answer replaces the callback, so only the latest caller is
		// notified.
		DownloadVideoCB = rd;

		fyber.RequestBrandEngageOffers(null, false);
	}

	override public void DownloadInterstitials(ReadyDelegate rd) {
		DownloadInterstitialCB = rd;

		fyber.RequestInterstitialAds();
	}

	override public void ShowVideo(ResultDelegate rd) {
		ShowVideoCB = rd;
		fyber.StartBrandEngage();
	}

	override public void ShowInterstitial(ResultDelegate rd) {
		ShowInterstitialCB = rd;
		fyber.ShowInterstitialAd();
	}

	// Called when a native exception has been received from our native code
	void OnNativeExceptionReceivedFromSDK(string message) {
		// A native exception fails every pending request, since it cannot be tied to one of them.
		if (ShowVideoCB != null) {
			ShowVideoCB (FENVEVEX.HYAds.ShowResult.Failed);
		}
		if (ShowInterstitialCB != null) {
			ShowInterstitialCB (FENVEVEX.HYAds.ShowResult.Failed);
		}

		// Download callbacks are cleared before the call, so a request made again from one keeps its own.
		ReadyDelegate videoCB = DownloadVideoCB, interstitialCB = DownloadInterstitialCB;
		DownloadVideoCB = null;
		DownloadInterstitialCB = null;
		if (videoCB != null) {
			videoCB(false);
		}
		if (interstitialCB != null) {
			interstitialCB(false);
		}

		// Callbacks are cleared so a late SDK event cannot report twice.
		ShowVideoCB = null;
		ShowInterstitialCB = null;
	}

	// Brand Engage
	//Called when the brand engage request sent to our native code was answered
	void OnSPBrandEngageResponseReceived(bool offersAvailable) {
		// Cleared before the call, so a request made again from the callback keeps its own.
		ReadyDelegate cb = DownloadVideoCB;
		DownloadVideoCB = null;
		if (cb != null) {
			cb(offersAvailable);
		}
	}
	
	//Called when the brand engage request sent to our native code produced an error
	void OnSPBrandEngageErrorReceived(string message) {
		ReadyDelegate cb = DownloadVideoCB;
		DownloadVideoCB = null;
		if (cb != null) {
			cb(false);
		}
	}
	
	//Called when the result of the mbe has been reveived from our native code
	void OnMBEResultReceived(string message) {
		if (ShowVideoCB != null) {
			// Only a finished close counts as Finished; any unrecognised message is treated as
			// Failed.
			switch(message) {
			case "CLOSE_FINISHED":
				ShowVideoCB(FENVEVEX.HYAds.ShowResult.Finished);
				break;
			case "CLOSE_ABORTED":
				ShowVideoCB(FENVEVEX.HYAds.ShowResult.Skipped);
				break;
			default:
				ShowVideoCB(FENVEVEX.HYAds.ShowResult.Failed);
				break;
			}			
			ShowVideoCB = null;
		}
	}

	// Interstitial
	//Called when an interstitial request answer has been received from our native code
	public void OnSPInterstitialResponseReceived(bool adsAvailable) {
		ReadyDelegate cb = DownloadInterstitialCB;
		DownloadInterstitialCB = null;
		if (cb != null) {
			cb(adsAvailable);
		}
	}
	
	//Called when an interstitial error has been received from our native code
	public void OnSPInterstitialErrorReceived(string message) {
		ReadyDelegate cb = DownloadInterstitialCB;
		DownloadInterstitialCB = null;
		if (cb != null) {
			cb(false);
		}
	}
	
	//Called when the interstitial close status has been received from our native code
	void OnSPInterstitialStatusCloseReceived(string closeReason) {
		if (ShowInterstitialCB != null) {
			// Any close reason counts as finished; interstitials have no skipped result here.
			ShowInterstitialCB(FENVEVEX.HYAds.ShowResult.Finished);
		}
		ShowInterstitialCB = null;
	}
	
	//Called when the close interstitial status has been received from our native code
	void OnSPInterstitialStatusErrorReceived(string message) {
		if (ShowInterstitialCB != null) {
			ShowInterstitialCB(FENVEVEX.HYAds.ShowResult.Failed);
		}
		ShowInterstitialCB = null;
	}
	
}
