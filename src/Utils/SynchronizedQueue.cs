/*
 * Blocking FIFO queue shared between threads: Enqueue adds an item and wakes all waiters, Dequeue
 * waits until an item arrives, and TryDequeue never waits. The lock object doubles as the disposed
 * flag. Dispose swaps it to null and wakes waiters, after which Dequeue, TryDequeue, Enqueue and
 * Clear throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Keysight.HiSlip.Client.Utils
{
	internal class SynchronizedQueue<T> : IDisposable
	{
		private object locker = new object();
		private Queue<T> privateQueue = new Queue<T>();

		public int Count
		{
			get
			{
				// This is read without the lock, so the count may already be stale when it is
				// used.
				return this.privateQueue.Count;
			}
		}

		public T Dequeue()
		{
			// Copying the lock into a local lets the method keep locking the same object even if
			// Dispose nulls the field meanwhile.
			object obj = this.locker;
			if (obj == null)
			{
				throw new ObjectDisposedException("SynchronizedQueue Dequeue");
			}
			T result;
			lock (obj)
			{
				while (this.privateQueue.Count == 0)
				{
					// Checked before each wait: a Dispose that pulsed before this lock was taken,
					// or that woke this wait, has left a null lock.
					if (this.locker == null)
					{
						throw new ObjectDisposedException("SynchronizedQueue Dequeue");
					}
					Monitor.Wait(obj);
				}
				result = this.privateQueue.Dequeue();
			}
			return result;
		}

		public bool TryDequeue(out T item)
		{
			object obj = this.locker;
			if (obj == null)
			{
				throw new ObjectDisposedException("SynchronizedQueue TryDequeue");
			}
			bool result;
			lock (obj)
			{
				if (this.privateQueue.Count == 0)
				{
					item = default(T);
					result = false;
				}
				else
				{
					item = this.privateQueue.Dequeue();
					result = true;
				}
			}
			return result;
		}

		public void Enqueue(T item)
		{
			object obj = this.locker;
			if (obj == null)
			{
				throw new ObjectDisposedException("SynchronizedQueue Enqueue");
			}
			lock (obj)
			{
				this.privateQueue.Enqueue(item);
				Monitor.PulseAll(obj);
			}
		}

		public void Clear()
		{
			object obj = this.locker;
			if (obj == null)
			{
				throw new ObjectDisposedException("SynchronizedQueue Clear");
			}
			lock (obj)
			{
				this.privateQueue.Clear();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Exchange makes a second Dispose a no-op, since it then gets null back.
			object obj = Interlocked.Exchange(ref this.locker, null);
			if (obj != null)
			{
				lock (obj)
				{
					Monitor.PulseAll(obj);
				}
			}
		}
	}
}
