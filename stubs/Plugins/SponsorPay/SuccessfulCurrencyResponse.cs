// Stand-in for the SponsorPay (Fyber) Unity plugin's SuccessfulCurrencyResponse (type named by
// src/SponsorPay/SuccessfulCurrencyResponseReceivedHandler.cs).
namespace SponsorPay
{
	public class SuccessfulCurrencyResponse
	{
	}
}
