using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.HiSlip.Client.Utils
{
	/// <summary>
	/// Provides methods for executing delegate asynchronously on separate thread.
	/// </summary>
	internal class TaskDispatcher : IDisposable
	{
		private class DispatchData
		{
			public Delegate method;
			public object[] parameters;
		}
		/// <summary>
		/// Queue for adding delegates
		/// </summary>
		private readonly BlockingCollection<DispatchData> queue;
		/// <summary>
		/// Token for canceling task executions
		/// </summary>
		private readonly CancellationTokenSource cancelToken;
		/// <summary>
		/// Object is disposed
		/// </summary>
		private volatile bool disposed;
		
		/// <summary>
		/// Task dispatcher constructor.
		/// </summary>
		public TaskDispatcher()
		{
			queue = new BlockingCollection<DispatchData>();
			cancelToken = new CancellationTokenSource();
			Task.Factory.StartNew(() =>
			{
				cancelToken.Token.ThrowIfCancellationRequested();
				while (!cancelToken.Token.IsCancellationRequested)
				{
					// Take blocks until an item arrives; cancelling throws and ends the worker
					// loop.
					var data = queue.Take(cancelToken.Token);
					// DynamicInvoke wraps any exception thrown by the delegate, and an exception
					// here ends the worker, so later items never run.
					data.method.DynamicInvoke(data.parameters);
				}
			}, cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Information if the queue is empty
		/// </summary>
		public bool Idle
		{
			get
			{
				// The queue can be empty while the last delegate is still running.
				return this.queue.Count == 0;
			}
		}

		/// <summary>
		/// Adds delegate to the queue
		/// </summary>
		/// <param name="m">delegate</param>
		/// <param name="args">arguments</param>
		public void BeginInvoke(Delegate m, params object[] args)
		{
			this.queue.Add(new DispatchData() { method = m, parameters = args });
		}

		/// <summary>
		/// Releases object 
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Disposal of the object
		/// </summary>
		/// <param name="disposing">disposing flag</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Cancel comes before the disposals so the worker leaves Take before the queue
					// is disposed.
					cancelToken.Cancel();
					cancelToken.Dispose();
					queue.Dispose();
				}

				disposed = true;
			}
		}
	}
}
