/*
 * Contract with a single method that reports, as a bool, whether something is reachable.
 */
namespace omniata
{
	public interface Reachability
	{
		bool Reachable ();
	}
}
