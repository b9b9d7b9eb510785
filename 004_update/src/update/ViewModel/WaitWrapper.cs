/*
 * Pairs an AutoResetEvent with an exit flag for waiting code.
 */
using System.Threading;

namespace update.ViewModel
{
    public class WaitWrapper
    {
        public AutoResetEvent Waiter;
        public bool IsExit;
    }
}
