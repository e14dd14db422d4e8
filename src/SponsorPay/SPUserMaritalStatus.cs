/*
 * Five marital status values for a user profile, with single at zero.
 */
namespace SponsorPay
{
	public enum SPUserMaritalStatus
	{
		single,
		relationship,
		married,
		divorced,
		engaged
	}
}
