using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

//
// UnitySynchronizationContext adapts the mechanism for queueing work onto Unity's main thread
//

// http://stackoverflow.com/questions/9206085/make-sure-certain-tasks-are-run-by-thread
public class UnitySynchronizationContext : SynchronizationContext {
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string name;

	public string Name { get { return name; } }

	// the queue for outstanding work
	private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue =
		new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

	public event EventHandler Activated;	// own event for Activate to mitigate race conditons

	public UnitySynchronizationContext( string name ) {
		this.name = name;
	}

	// the async/await stuff invokes this...
	public override void Post( SendOrPostCallback d, object state ) {
		// This only queues the callback; it runs on whichever thread next calls
		// ExecutePendingContinuations. The collection is thread-safe, so any thread may post.
		queue.Add( new KeyValuePair<SendOrPostCallback, object>( d, state ) );
	}

	// Do not destroy this SynchronizationContext, destory the one who hooks it.
	// A MonoBehaviour usually do this job.
	public void Activate() {
		// Subscribers are cleared after the first call, so handlers added later need another
		// Activate.
		if (null != Activated)
			Activated( this, EventArgs.Empty );
		// to enforce the 'once' style, but could causes a leak
		Activated = null;
	}

	public void ExecutePendingContinuations() {
		KeyValuePair<SendOrPostCallback, object> work;
		// TryTake never blocks. Work posted by a callback during the loop runs in the same call,
		// and an exception leaves the rest queued.
		while (queue.TryTake( out work )) {
			work.Key( work.Value );
		}
	}
}
