using System;
using System.Diagnostics.Tracing;

namespace Keysight.HiSlip.Client.Logging
{
    /// <summary>
    /// Instrument EtwEvents Event Source
    /// </summary>
    [EventSource(Name = "Keysight-Uxm-Platform-Instrument")]
    class InstrumentEventSource : EventSource
    {
        /// <summary> Keywords used by the events </summary>
        public static class Keywords
        {
            /// <summary>
            /// EtwEvents keyword
            /// </summary>
            public const EventKeywords Platform = (EventKeywords)1;
            /// <summary>
            /// HSL IO keyword
            /// </summary>
            public const EventKeywords Module = (EventKeywords)(1 << 2);
        }

        /// <summary> Sample source instance </summary>
        public static InstrumentEventSource Log { get { return instance.Value; } }

        /// <summary>
        /// Dump the connection exchanged in instrument
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">The device in the instrument</param>
        /// <param name="log">The log with the tcpip request and answer</param>
        [Event(1, Message = "[{0}:{1}] {2}", Level = EventLevel.Verbose, Keywords = Keywords.Platform | Keywords.Module)]
        public void Dump(string address, string device, string log)
        { WriteEvent(1, address, device, log); }

        /// <summary>
        /// The instrument is shutdown abruptly
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        [Event(3, Message = "[{0}:{1}] Instrument disconnected", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module)]
        public void Disconnected(string address, string device)
        { WriteEvent(3, address, device); }

        /// <summary>
        /// Executing an the instrument firmware
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="command">String with the command send to instrument</param>
        [Event(4, Message = "[{0}:{1}] Execute command {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Execute)]
        public void ExecuteOperationStart(string address, string device, string command)
        { WriteEvent(4, address, device, command); }

        /// <summary>
        /// Complete of execute an the instrument firmware
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="command">String with the command send to instrument</param>
        [Event(5, Message = "[{0}:{1}] Executed command {2} END", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Execute)]
        public void ExecuteOperationEnd(string address, string device, string command)
        { WriteEvent(5, address, device, command); }

        /// <summary>
        /// Query start the instrumento to read data
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="query">String with the command send to instrument</param>
        [Event(6, Message = "[{0}:{1}] Query Start: {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Query)]
        public void QueryStart(string address, string device, string query)
        { WriteEvent(6, address, device, query); }

        /// <summary>
        /// Query end the instrumento to read data
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="query">String with the command send to instrument</param>
        /// <param name="rsp">The data read from the instrument</param>
        [Event(7, Message = "[{0}:{1}] Query:{2} Response: {3}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Query)]
        public void QueryEnd(string address, string device, string query, string rsp)
        { WriteEvent(7, address, device, query, rsp); }

        /// <summary>
        /// Exception received
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="exMsg">The error message of the exception</param>
        [Event(8, Message = "[{0}:{1}] Exception : {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module)]
        public void Exception(string address, string device, string exMsg)
        { WriteEvent(8, address, device, exMsg); }

        #region Privates
        /// <summary>
        /// Lazy creates one shared EventSource the first time Log is read. EventSource names must
        /// be unique within a process, so a single instance is kept.
        /// </summary>
        private static readonly Lazy<InstrumentEventSource> instance = new Lazy<InstrumentEventSource>(() => new InstrumentEventSource());
        #endregion
    }
}
