/*
 * Checks that UnityTaskScheduler holds work posted from another thread until Activate is called,
 * and that Activate then runs that work on the thread that calls it. The first test covers tasks
 * started on the scheduler, and the second covers an await continuation captured through the
 * scheduler's Context.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class TaskHelperTests
{
    [Fact]
    public void QueuedTasksRunOnlyOnActivateOnTheCallingThreadInOrder()
    {
        UnityTaskScheduler scheduler = new UnityTaskScheduler("Main");
        List<string> ran = new List<string>();
        List<int> threads = new List<int>();
        // The tasks are queued from a separate thread so the test can show that they later run on
        // the thread that calls Activate, not on the thread that queued them.
        Thread other = new Thread(() =>
        {
            foreach (string name in new[] { "a", "b", "c" })
                Task.Factory.StartNew(() => { ran.Add(name); threads.Add(Environment.CurrentManagedThreadId); },
                    CancellationToken.None, TaskCreationOptions.None, scheduler);
        });
        other.Start();
        other.Join();
        // The queuing thread has finished, but nothing has run yet, so queuing a task does not
        // execute it.
        Assert.Empty(ran);

        SynchronizationContext previous = SynchronizationContext.Current;
        try
        {
            scheduler.Activate();
        }
        finally
        {
            // The previous context is put back even if Activate throws, so other tests on this
            // thread do not run under whatever context Activate leaves behind.
            SynchronizationContext.SetSynchronizationContext(previous);
        }
        Assert.Equal(new[] { "a", "b", "c" }, ran);
        // Each recorded thread id must equal the test thread's id.
        Assert.All(threads, t => Assert.Equal(Environment.CurrentManagedThreadId, t));
    }

    [Fact]
    public void AnAwaitContinuationWaitsForActivate()
    {
        UnityTaskScheduler scheduler = new UnityTaskScheduler("Main");
        TaskCompletionSource<int> signal = new TaskCompletionSource<int>();
        List<string> log = new List<string>();
        int afterThread = 0;
        SynchronizationContext previous = SynchronizationContext.Current;
        try
        {
            // With the scheduler's Context current, the await below captures it, so the
            // continuation is posted to the scheduler and not run where the signal completes.
            SynchronizationContext.SetSynchronizationContext(scheduler.Context);
            Func<Task> work = async () =>
            {
                log.Add("before");
                await signal.Task;
                log.Add("after");
                afterThread = Environment.CurrentManagedThreadId;
            };
            // The lambda runs synchronously up to the await, which logs only "before".
            work();
            Thread other = new Thread(() => signal.SetResult(1));
            other.Start();
            other.Join();
            // The signal completed on another thread, yet "after" is still missing because the
            // continuation is waiting in the scheduler's queue.
            Assert.Equal(new[] { "before" }, log);

            scheduler.Activate();
            Assert.Equal(new[] { "before", "after" }, log);
            Assert.Equal(Environment.CurrentManagedThreadId, afterThread);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }
}
