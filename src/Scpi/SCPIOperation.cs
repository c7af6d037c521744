using System;
using System.Threading;

namespace Keysight.HiSlip.Client.Scpi
{
	/// <summary>
	/// Base class for scpi transaction.
	/// </summary>
	internal abstract class SCPIOperation : IDisposable
	{
		/// <summary>
		/// Transaction finished signal.
		/// </summary>
		protected AutoResetEvent OperationFinished;
		
		/// <summary>
		/// Lock object used to detect if another client is waiting for this transaction.
		/// </summary>
		private Object clientLock;
		/// <summary>
		/// Stored output string. 
		/// </summary>
		protected string messageOutput;
		/// <summary>
		/// The SCPI exception.
		/// </summary>
		private Exception operationError;
		/// <summary>
		/// Timeout for this transaction.
		/// </summary>
		private int operationTimeout;

		/// <summary>
		/// Analyzes the register state of the device.
		/// </summary>
		public abstract Boolean GenerateOperationResult(SCPIRegisterReader currentRegState);

		/// <summary>
		/// The SCPI exception.
		/// </summary>
		public Exception OperationError
		{
			get
			{
				return this.operationError;
			}
			set
			{
				this.operationError = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="timeout">Timeout in miliseconds or -1 if infinite.</param>
		public SCPIOperation(int timeout)
		{
			this.OperationFinished = new AutoResetEvent(false);
			clientLock = null;
			this.operationTimeout = timeout;
			operationError = null;
		}

		/// <summary>
		/// This method sets the error and releases the waiting threads.
		/// </summary>
		/// <param name="ex">Exception.</param>
		public void SetOperationError(Exception ex)
		{
			this.operationError = ex;
			this.OperationFinished.Set();
		}

		/// <summary>
		/// Waits for the transaction to be completed and returns its output.
		/// </summary>
		/// <returns>Transaction output.</returns>
		internal virtual string WaitOperationComplete()
		{
			// Only one thread may wait; a second caller gets an exception instead of blocking.
			if (Interlocked.CompareExchange(ref clientLock, new object(), null) != null)
			{
				throw new ApplicationException("There is another client already waiting");
			}

			lock (clientLock)
			{
				bool result = this.OperationFinished.WaitOne(operationTimeout);

				// A stored error takes precedence over a timeout.
				if (this.OperationError != null)
				{
					throw this.OperationError;
				}
				
				if (!result)
				{
					throw new TimeoutException();
				}

				return this.messageOutput;
			}
		}

		/// <summary>
		/// Object disposal.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Object disposal.
		/// </summary>
		/// <param name="disposing">Flag.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Claims the lock if it is free; if a waiter already holds it, that waiter is
				// released with an ObjectDisposedException.
				var old = Interlocked.CompareExchange(ref clientLock, new object(), null);

				if (old != null)
				{
					this.SetOperationError(new ObjectDisposedException("SCPIOperation has been disposed"));

					// Waits for the released waiter to leave the lock before the event is
					// disposed.
					lock (old)
					{
						Thread.Yield();
					}
				}
				
				this.OperationFinished.Dispose();
			}
		}
	}
}
