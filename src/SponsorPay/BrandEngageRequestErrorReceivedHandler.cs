/*
 * Callback signature that receives a message string when a BrandEngage request fails.
 */
namespace SponsorPay
{
	public delegate void BrandEngageRequestErrorReceivedHandler (string message);
}
