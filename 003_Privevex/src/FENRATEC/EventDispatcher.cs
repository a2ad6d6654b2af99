/*
 * Queues event args posted from any thread and delivers them in posting order to the publisher's
 * NoahEvent on one background worker started by the constructor. Post enqueues under queueLock and
 * sets an auto-reset signal. The worker dequeues under the same lock, calls the publisher outside
 * it, and waits on the signal only when the queue is empty. Dispose posts a null stop marker and
 * joins the worker, so events posted before it are still delivered.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;
using CommonUtil;

namespace FENRATEC
{
	internal class EventDispatcher : IDisposable
	{
		public EventDispatcher(EventPublisher publisher)
		{
			this.eventQueue = new Queue<INCEventArgs>();
			this.eventSignal = new AutoResetEvent(false);
			this.queueLock = new object();
			this.log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			try
			{
				if (this.log.IsDebugEnabled)
				{
					this.log.Debug(this.logBeginPrefix + Translation.MapString(13948));
				}
				this.publisher = publisher;
				Thread thread = new Thread(new ThreadStart(this.ProcessQueue));
				thread.IsBackground = true;
				thread.Name = string.Format(Translation.MapString(13998), Thread.CurrentThread.ManagedThreadId);
				this.workerThread = thread;
				thread.Start();
			}
			finally
			{
				if (this.log.IsDebugEnabled)
				{
					this.log.Debug(this.logEndPrefix + Translation.MapString(14040));
				}
			}
		}

		public void Post(INCEventArgs eventArgs)
		{
			lock (this.queueLock)
			{
				this.eventQueue.Enqueue(eventArgs);
			}
			this.eventSignal.Set();
		}

		private void ProcessQueue()
		{
			INCEventArgs eventArgs;
			for (;;)
			{
				eventArgs = null;
				lock (this.queueLock)
				{
					// A dequeued null ends the worker thread, and any entries queued after it are
					// never delivered.
					if (1 <= this.eventQueue.Count)
					{
						eventArgs = this.eventQueue.Dequeue();
						if (eventArgs == null)
						{
							return;
						}
					}
				}
				if (eventArgs == null)
				{
					// Waiting outside the lock keeps Post from blocking. A Set made before this
					// WaitOne stays pending, so no wake-up is lost.
					this.eventSignal.WaitOne();
				}
				else
				{
					this.publisher.NoahEvent(eventArgs);
				}
			}
		}

		public void Dispose()
		{
			try
			{
				if (this.log.IsDebugEnabled)
				{
					this.log.Debug(this.logBeginPrefix + Translation.MapString(14090));
				}
				this.Post(null);
				// Joining before Close keeps the worker from waiting on a closed handle.
				this.workerThread.Join();
				this.eventSignal.Close();
			}
			finally
			{
				if (this.log.IsDebugEnabled)
				{
					this.log.Debug(this.logEndPrefix + Translation.MapString(14112));
				}
			}
		}

		private readonly string logBeginPrefix = Translation.MapString(13808);

		private readonly string logEndPrefix = Translation.MapString(13878);

		private readonly ILog log;

		private readonly Queue<INCEventArgs> eventQueue;

		private readonly AutoResetEvent eventSignal;

		private readonly object queueLock;

		private readonly Thread workerThread;

		private readonly EventPublisher publisher;
	}
}
