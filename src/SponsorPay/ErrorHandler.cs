/*
 * Callback signature that passes a RequestError value to its subscriber when a request fails.
 */
namespace SponsorPay
{
	public delegate void ErrorHandler (RequestError error);
}
