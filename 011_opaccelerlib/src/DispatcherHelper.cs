using System;
using System.Windows.Threading;

namespace opaccelerlib
{
    /// <summary>
    /// Runs work on the UI thread from any thread. <see cref="Initialize"/> is called once on the UI thread at start.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once when called on the UI thread, else queues it there. With <paramref name="lowPriority"/>
        /// the queued action waits until the UI thread is idle (a finalizer's clean-up, for example).
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action, bool lowPriority = false)
        {
            if (UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action, lowPriority ? DispatcherPriority.Background : DispatcherPriority.Normal);
        }
    }
}
