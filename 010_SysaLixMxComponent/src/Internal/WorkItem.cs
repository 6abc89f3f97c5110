/*
 * Wraps an action so that one thread can run it while another blocks until it finishes. Invoke
 * stores any exception instead of throwing it, then sets a manual-reset signal that Wait checks
 * with a timeout.
 */
using System;
using System.Threading;

namespace SysaLix.MxComponent.Internal
{
    internal sealed class WorkItem : IDisposable
    {
        private readonly EventWaitHandle _signal;

        public WorkItem(Action action)
        {
            _signal = new EventWaitHandle(false, EventResetMode.ManualReset);
            Action = action;
        }

        public Action Action { get; }

        public Exception Exception { get; private set; }

        public void Dispose()
        {
            _signal?.Dispose();
        }

        public void Invoke()
        {
            try
            {
                Action.Invoke();
            }
            catch (Exception ex)
            {
                Exception = ex;
            }

            // The signal is set even when the action throws, so a waiter is released and can read
            // Exception.
            _signal.Set();
        }

        public bool Wait(int timeout)
        {
            return _signal.WaitOne(timeout);
        }
    }

    internal sealed class WorkItemResult
    {
    }
}
