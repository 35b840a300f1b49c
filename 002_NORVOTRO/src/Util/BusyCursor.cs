/*
 * Sets the mouse override cursor for as long as an instance lives. A static stack lets instances
 * nest, and disposal restores whichever cursor was set before.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace NORVOTRO.Util
{
    /// <summary>
    ///     Change the UI mouse cursor until this object is disposed.
    /// </summary>
    public class BusyCursor : IDisposable
    {
        private static readonly Stack<Cursor> SStack = new Stack<Cursor>();

        public BusyCursor(Cursor changeToCursor)
        {
            SStack.Push(changeToCursor);
            Mouse.OverrideCursor = changeToCursor;
        }

        public void Dispose()
        {
            // Instances must be disposed in reverse order of creation. For example, with Wait then
            // AppStarting pushed, disposing the inner one puts Wait back, and disposing the outer
            // one clears the override to null.
            SStack.Pop();

            var cursor = SStack.Count > 0 ? SStack.Peek() : null;
            Mouse.OverrideCursor = cursor;
        }
    }
}
