/*
 * Event data holding an unhandled exception object, which need not derive from Exception, and
 * whether the runtime is terminating; both are fixed at construction.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace update.Tools
{

    [Serializable]
    [ComVisible(true)]
    public class UnhandledExceptionEventArgs : EventArgs
    {
        private Object _Exception;
        private Boolean _IsTerminating;

        public UnhandledExceptionEventArgs(Object exception, Boolean isTerminating)
        {
            _Exception = exception;
            _IsTerminating = isTerminating;
        }

        public Object ExceptionObject
        {
            // Declares the getters unable to corrupt state and certain to succeed, so they may be
            // called inside constrained execution regions.
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return _Exception;
            }
        }

        public Boolean IsTerminating
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return _IsTerminating;
            }
        }
    }
}
