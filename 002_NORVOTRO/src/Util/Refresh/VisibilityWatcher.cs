/*
 * Polls a control on a timer until VisibilityHelper reports it visible to the user, then stops
 * polling. Each call to PaintOnceWhenVisible disposes and replaces any earlier timer, so only one
 * poll runs per watcher.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using Timer = System.Timers.Timer;

namespace NORVOTRO.Util.Refresh
{
    public class VisibilityWatcher
    {
        private const double defaultInterval = 500;

        private Timer timer;
        private Control monitored;

        public VisibilityWatcher(Control monitored)
        {
            this.monitored = monitored;
        }

        public void PaintOnceWhenVisible(double? recheckInterval = null)
        {
            if (timer != null)
                timer.Dispose();

            // The interval is in milliseconds, so the default rechecks every half second.
            timer = new Timer(recheckInterval ?? defaultInterval);
            /* Say we were watching control A to become visible (A.IsVisibleToUser == true)
            This is to prevent expensive not-required updates when the control is being hidden and 
            then shown repeatedly i.e. this is happening when user is switching between different task.
            Note: at this moment it does not work for containers with child controls, only for single controls 
            */
            timer.SynchronizingObject = monitored;
            timer.AutoReset = false; //to lower the risk of a user manually disposing this 
            // With AutoReset off, each tick fires once; the handler restarts the timer only while
            // the control is still hidden, and it runs on the control's thread because of
            // SynchronizingObject.
            timer.Elapsed += (x, e) =>
            {
                try
                {
                    if (VisibilityHelper.IsControlVisibleToUser(monitored))
                    {
                        //now we know A is visible to user - this is when we can call A.Refresh() safely
                        return;
                    }

                    timer.Start();
                }
                catch (ObjectDisposedException) { } //so if the user disposes early, then we stop trying to update
            };
            timer.Start();
        }
    }
}
