/*
 * Calls the C runtime _fpreset through P/Invoke to reinitialise the calling thread's
 * floating-point state. ClearFpError is the only caller shown.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace NORVOTRO.Util
{
    internal static class LoadHelper
    {
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _fpreset();

        // There was an issue with the HighLighter causing random floating point errors.
        // Clearing out the floating point state seemed to work.
        public static void ClearFpError()
        {
            _fpreset();
        }
    }
}
