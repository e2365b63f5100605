/*
 * Collects tasks in a locked first-in-first-out list and runs them only when Activate is called,
 * on whichever thread calls it. Activate makes the owned context current on that thread, then
 * drains the queue and the context's pending continuations. Inline execution is refused unless
 * that context is current.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public class UnityTaskScheduler : TaskScheduler {
  private readonly string name;
  private readonly UnitySynchronizationContext context;
  /// <summary>
  /// Queuing threads and the draining thread share this list, so every access locks it.
  /// </summary>
  private readonly LinkedList<Task> queue = new LinkedList<Task>();

  public UnityTaskScheduler(string name) {
    this.name = name;
    this.context = new UnitySynchronizationContext(name);
  }

  public string Name { get { return this.name; } }

  public UnitySynchronizationContext Context { get { return this.context; } }

  public void Activate() {
    SynchronizationContext.SetSynchronizationContext(this.Context);
    this.Context.Activate();
    this.ExecutePendingTasks();
    this.Context.ExecutePendingContinuations();
  }

  protected override IEnumerable<Task> GetScheduledTasks() {
    lock(this.queue) {
      return this.queue.ToArray();
    }
  }

  protected override void QueueTask(Task task) {
    lock(this.queue) {
      this.queue.AddLast(task);
    }
  }

  protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
    if(SynchronizationContext.Current != this.Context)
      return false;

    if(taskWasPreviouslyQueued) {
      lock(this.queue) {
        // The task is removed first so the drain does not meet it again and treat the failed
        // second run as an error.
        this.queue.Remove(task);
      }
    }

    return this.TryExecuteTask(task);
  }

  private void ExecutePendingTasks() {
    while(true) {
      Task next;
      lock(this.queue) {
        if(this.queue.Count == 0)
          break;
        // The lock is released before the task runs, so work that the task queues is picked up by
        // this same loop.
        next = this.queue.First.Value;
        this.queue.RemoveFirst();
      }
      if(next != null) {
        bool success = this.TryExecuteTask(next);
        // A task that could not run is treated as an error and stops the drain; one cancelled
        // while it waited in the queue is passed over.
        if(!success && !next.IsCanceled)
          throw new InvalidOperationException();
      }
    }
  }

}
