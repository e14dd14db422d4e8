/*
 * Five log severities, ordered from DEBUG at zero up to FATAL at four.
 */
namespace omniata
{
	public enum LogLevel
	{
		DEBUG, INFO, WARN, ERROR, FATAL
	};
}
