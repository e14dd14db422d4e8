/*
 * Gender choice for a user profile, with other declared as the third value.
 */
namespace SponsorPay
{
	public enum SPUserGender
	{
		male,
		female,
		other
	}
}
