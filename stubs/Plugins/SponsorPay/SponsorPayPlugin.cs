// Stand-in for the SponsorPay (Fyber) Unity plugin's SponsorPayPlugin and the ad service behind it:
// requested offers and interstitials become available, and a shown ad closes as finished. Answers
// come on the next frame (through SponsorPayPluginMonoBehaviour), from the settings below as they are then.
using System;
using System.Collections.Generic;

namespace SponsorPay
{
	public class SponsorPayPlugin
	{
		public bool OffersAvailable = true;
		public bool InterstitialsAvailable = true;
		public string BrandEngageResult = "CLOSE_FINISHED";
		public string InterstitialCloseReason = "ReasonUserClosedAd";
		// What the plugin was started with.
		public string AppId;
		public string UserId;
		public string SecurityToken;

		public event NativeExceptionHandler OnNativeExceptionReceived;
		public event BrandEngageRequestResponseReceivedHandler OnBrandEngageRequestResponseReceived;
		public event BrandEngageRequestErrorReceivedHandler OnBrandEngageRequestErrorReceived;
		public event BrandEngageResultHandler OnBrandEngageResultReceived;
		public event InterstitialRequestResponseReceivedHandler OnInterstitialRequestResponseReceived;
		public event InterstitialRequestErrorReceivedHandler OnInterstitialRequestErrorReceived;
		public event InterstitialStatusCloseHandler OnInterstitialStatusCloseReceived;
		public event InterstitialStatusErrorHandler OnInterstitialStatusErrorReceived;

		List<Action> m_answers = new List<Action>();

		// The stand-in service keeps no log.
		public void EnableLogging(bool shouldEnableLogging)
		{
		}

		public void SetLogLevel(SPLogLevel logLevel)
		{
		}

		public void Start(string appId, string userId, string securityToken)
		{
			AppId = appId;
			UserId = userId;
			SecurityToken = securityToken;
		}

		public void RequestBrandEngageOffers(string currencyName, bool queryVCS)
		{
			m_answers.Add(() => OnBrandEngageRequestResponseReceived?.Invoke(OffersAvailable));
		}

		public void RequestInterstitialAds()
		{
			m_answers.Add(() => OnInterstitialRequestResponseReceived?.Invoke(InterstitialsAvailable));
		}

		public void StartBrandEngage()
		{
			m_answers.Add(() => OnBrandEngageResultReceived?.Invoke(BrandEngageResult));
		}

		public void ShowInterstitialAd()
		{
			m_answers.Add(() => OnInterstitialStatusCloseReceived?.Invoke(InterstitialCloseReason));
		}

		internal void DeliverAnswers()
		{
			var answers = m_answers;
			m_answers = new List<Action>();
			foreach (var answer in answers)
			{
				answer();
			}
		}
	}
}
