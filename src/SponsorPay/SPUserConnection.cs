/*
 * Two user connection choices, declared in order as wifi and then three_g.
 */
namespace SponsorPay
{
	public enum SPUserConnection
	{
		wifi,
		three_g
	}
}
