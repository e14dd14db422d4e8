/*
 * Callback signature that receives a message string for an interstitial status error.
 */
namespace SponsorPay
{
	public delegate void InterstitialStatusErrorHandler (string message);
}
