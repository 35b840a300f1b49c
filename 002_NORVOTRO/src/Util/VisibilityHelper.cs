/*
 * Asks Windows whether a WinForms control has anything pending to repaint, and treats a non-empty
 * update region as visible.
 */
using System.Drawing;
using System.Runtime.InteropServices;
namespace NORVOTRO.Util
{
    internal static class VisibilityHelper
    {
        private struct RECT
        {
            public int Left, Top, Right, Bottom;

            public int Width { get { return Right - Left; } }
            public int Height { get { return Bottom - Top; } }
        }

        [DllImport("user32.dll")]
        private static extern bool GetUpdateRect(System.IntPtr hWnd, ref RECT rect, bool bErase);

        internal static bool IsControlVisibleToUser(System.Windows.Forms.Control control)
        {
            // Invalidating first gives the window a pending update region. GetUpdateRect returns
            // true only if that region is non-empty. Reading Handle creates the window handle if
            // it does not exist yet.
            control.Invalidate();
            System.Drawing.Rectangle rc = control.Bounds;
            RECT rect = new RECT
            {
                Left = rc.Left,
                Right = rc.Right,
                Top = rc.Top,
                Bottom = rc.Bottom
            };
            return GetUpdateRect(control.Handle, ref rect, false);
        }
    }
}
