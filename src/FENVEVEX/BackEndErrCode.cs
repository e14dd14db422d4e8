/*
 * Negative backend error codes grouped by hundreds: request problems, purchase verification, and
 * database read or write failures.
 */
namespace FENVEVEX
{
	public enum BackEndErrCode
	{
		ParameterNotFound	= -500,
		InvalidParameter	= -501,
		ServerBusy			= -502,
		NoNetwork			= -503,
		
		PurchaseAlreadyVerified = -600,

		ReadDBError = -700,
		WriteDBError = -701,
	}
}
