/*
 * Runs queued actions one at a time on a single long-running background task and blocks each
 * caller until its action finishes or Timeout elapses. Invoke enqueues a WorkItem, wakes the
 * worker through the event, waits, then rethrows any captured exception with its original stack
 * trace. Queued work only runs after Start. Dispose cancels the loop and waits for the task before
 * releasing the event and token source.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.MxComponent.Internal
{
  internal sealed class Dispatcher : IDisposable
  {
    private CancellationTokenSource _cts;
    private Task _task;

    private readonly ConcurrentQueue<WorkItem> _actionQueue = new ConcurrentQueue<WorkItem>();
    private readonly AutoResetEvent _event = new AutoResetEvent(false);

    public Dispatcher()
    {
    }
    
    private void WorkerThread()
    {
      while (!_cts.IsCancellationRequested)
      {
        if (_actionQueue.TryDequeue(out WorkItem action))
        {
          action.Invoke();
        }
        else
        {
          // Sleeps until Invoke signals or 100 ms pass, so a cancellation is noticed within about
          // 100 ms even when no work arrives.
          _event.WaitOne(100);
        }
      }
    }

    public int Timeout { get; set; } = 1000;

    public WorkItem Invoke(Action action)
    {
      var item = new WorkItem(action);
      _actionQueue.Enqueue(item);
      _event.Set();
      if (!item.Wait(Timeout))
        throw new TimeoutException();
      if (item.Exception != null)
        ExceptionDispatchInfo.Capture(item.Exception).Throw();
      return item;
    }

    public void Start()
    {
      var running = _task is { Status: TaskStatus.Running };
      if (running) return;
      
      _cts = new CancellationTokenSource();
      _task = Task.Factory.StartNew(WorkerThread, TaskCreationOptions.LongRunning);
    }
    
    public void Stop()
    {
      _cts.Cancel();
    }

    public void Dispose()
    {
      _cts?.Cancel();
      _task?.Wait();
      _task?.Dispose();
      _event.Dispose();
      _cts?.Dispose();
    }
  }
}
