/*
 * Callback signature that carries a coin delta as a double, together with its transaction id
 * string.
 */
namespace SponsorPay
{
	public delegate void DeltaOfCoinsResponseReceivedHandler (double deltaOfCoins, string transactionId);
}
