/*
 * Callback signature that receives a message string when an interstitial request fails.
 */
namespace SponsorPay
{
	public delegate void InterstitialRequestErrorReceivedHandler (string message);
}
