// Replacement for AsoboMisc.WPF.UiServices (internal library): shows the wait cursor until the
// dispatcher has nothing left to do.
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace AsoboMisc.WPF
{
    public static class UiServices
    {
        private static DispatcherTimer _IdleTimer;

        /// <summary>Wait cursor from now until the UI thread is idle again.</summary>
        public static void SetBusyState()
        {
            if (_IdleTimer != null)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            // A timer of ApplicationIdle priority ticks only once the dispatcher's queue is empty.
            _IdleTimer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (s, e) =>
            {
                _IdleTimer.Stop();
                _IdleTimer = null;
                Mouse.OverrideCursor = null;
            }, Dispatcher.CurrentDispatcher);
        }
    }
}
