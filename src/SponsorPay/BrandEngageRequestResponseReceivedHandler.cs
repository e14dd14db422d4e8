/*
 * Callback signature that reports, through a bool, whether BrandEngage offers are available.
 */
using AOT;

namespace SponsorPay
{
	public delegate void BrandEngageRequestResponseReceivedHandler(bool offersAvailable);
}
