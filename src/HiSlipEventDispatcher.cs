/*
 * Queues HiSLIP events and later invokes every subscriber with them, using BeginInvoke from the
 * TaskDispatcher base class. Dispatch hands ThreadWork to the base, and ThreadWork calls each
 * subscriber in turn, so a subscriber that throws does not stop the others.
 */
namespace Keysight.HiSlip.Client
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Keysight.HiSlip.Client.Utils;

    // dispatches Hislip events to subscribers via an event queue
    internal class HiSlipEventDispatcher : TaskDispatcher
    {
        /// <summary>
        /// Public field that AsyncMessageEvent adds to and removes from.
        /// </summary>
        public HiSlipEventDelegate EventHandlers = null;

        private readonly HiSlipEventDelegate threadMethod;

        public HiSlipEventDispatcher()
        {
            threadMethod = new HiSlipEventDelegate(ThreadWork);
        }

        private void ThreadWork(HiSlipEventCode eventCode, params object[] eventData)
        {
            // The handlers are copied to a local first, so a subscribe or unsubscribe during the
            // call does not affect this dispatch.
            HiSlipEventDelegate handlers = EventHandlers;
            if (handlers != null)
            {
                // A subscriber may throw. The exception is traced and the invocation
                // continues with the other subscribers.
                Delegate[] invokelist = handlers.GetInvocationList();
                foreach (HiSlipEventDelegate del in invokelist)
                {
                    try
                    {
                        // Each delegate in the list is called on its own, so its exception is
                        // caught and traced alone.
                        del.Invoke(eventCode, eventData);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("HislipEventDispatcher::threadWork(event={0}) Unhandled {1} executing client code Thread:{2}",
                            eventCode, ex.GetType().ToString(), Thread.CurrentThread.ManagedThreadId);
                    }
                }
            }
        }

        public void Dispatch(HiSlipEventCode eventCode, params object[] eventData)
        {
            // Returns without waiting for the subscribers to run.
            BeginInvoke(threadMethod, eventCode, eventData);
        }
    }
}
