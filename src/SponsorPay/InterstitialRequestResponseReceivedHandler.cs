/*
 * Callback signature that reports, through a bool, whether interstitial offers are available.
 */
namespace SponsorPay
{
	public delegate void InterstitialRequestResponseReceivedHandler (bool offersAvailable);
}
