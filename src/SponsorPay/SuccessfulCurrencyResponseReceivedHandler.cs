/*
 * Callback signature that hands a SuccessfulCurrencyResponse object to its subscriber.
 */
using AOT;

namespace SponsorPay
{
	public delegate void SuccessfulCurrencyResponseReceivedHandler (SuccessfulCurrencyResponse response);
}
