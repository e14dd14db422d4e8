/*
 * Four sexual orientation values for a user profile, with unknown declared last.
 */
namespace SponsorPay
{
	public enum SPUserSexualOrientation
	{
		straight,
		bisexual,
		gay,
		unknown
	}
}
