/*
 * Callback signature that delivers a BrandEngage result as a single message string.
 */
namespace SponsorPay
{
	public delegate void BrandEngageResultHandler (string message);
}
