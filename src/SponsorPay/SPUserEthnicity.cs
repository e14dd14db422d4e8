/*
 * Nine ethnicity values for a user profile, with other declared last.
 */
namespace SponsorPay
{
	public enum SPUserEthnicity
	{
		asian,
		black,
		hispanic,
		indian,
		middle_eastern,
		native_american,
		pacific_islander,
		white,
		other
	}
}
