/*
 * Tells whether the program runs in a debug session, that is with a debugger attached. Debug
 * logging and performance tracking work only then.
 */
namespace CDACommon.Debug
{
	public static class DebugUtil
	{
		public static bool IsDebugSession => System.Diagnostics.Debugger.IsAttached;
	}
}
