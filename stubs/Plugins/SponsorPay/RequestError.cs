// Stand-in for the SponsorPay (Fyber) Unity plugin's RequestError (type named by src/SponsorPay/ErrorHandler.cs).
namespace SponsorPay
{
	public class RequestError
	{
	}
}
