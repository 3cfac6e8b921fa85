/*
 * Forwards progress events to a handler with the percentage scaled to a quarter, and on disposal
 * reports 100 percent with the state "done".
 */
using System;
using System.ComponentModel;

namespace DocumentCapture
{
    class ProgressReporter : IDisposable
    {
        ProgressChangedEventHandler handler;

        public ProgressReporter(ProgressChangedEventHandler handler)
        {
            this.handler = handler;
        }

        public void ReportUndoProgress(object sender, ProgressChangedEventArgs e)
        {
            if (handler != null)
            {
                // Integer division means 50 percent arrives as 12 and 100 as 25.
                handler(
                    sender,
                    new ProgressChangedEventArgs(e.ProgressPercentage / 4, e.UserState));
            }
        }

        #region IDisposable メンバ

        public void Dispose()
        {
            if (handler != null)
            {
                // Disposal sends this report even if no progress was forwarded before.
                handler(this, new ProgressChangedEventArgs(100, "done"));
            }
        }

        #endregion
    }
}
