/*
 * Severity levels for log entries; Debug has the highest underlying value, 3.
 */
namespace CDACommon.Debug
{
	public enum LogLevel
	{
		Info,
		Warning,
		Error,
		Debug
	}
}
