/*
 * Callback signature, InterstitialStatusCloseHandler, that receives the close reason as a string.
 */
namespace SponsorPay
{
	public delegate void InterstitialStatusCloseHandler (string closeReason);
}
