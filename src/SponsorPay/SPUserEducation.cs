/*
 * Nine education levels for a user profile, beginning with other and none.
 */
namespace SponsorPay
{
	public enum SPUserEducation
	{
		other,
		none,
		high_school,
		in_college,
		some_college,
		associates,
		bachelors,
		masters,
		doctorate
	}
}
