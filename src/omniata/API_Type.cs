/*
 * Two API kinds, with ANALYZER at zero and ACQUIRER at one.
 */
namespace omniata
{
	public enum API_Type
	{
		ANALYZER,
		ACQUIRER
	};
}
