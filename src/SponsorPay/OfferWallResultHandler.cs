/*
 * Callback signature that delivers an offer wall result as a single message string.
 */
namespace SponsorPay
{
	public delegate void OfferWallResultHandler (string message);
}
