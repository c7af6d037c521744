using System;
using System.Diagnostics.Tracing;

namespace Keysight.HiSlip.Client.Logging
{
    /// <summary>
    /// Instrument EtwEvents Event Source
    /// </summary>
    [EventSource(Name = UxmEventSources.InstrumentEventSource)]
    class InstrumentEventSource : EventSource
    {
        /// <summary> Keywords used by the events </summary>
        public static class Keywords
        {
            /// <summary>
            /// EtwEvents keyword
            /// </summary>
            public const EventKeywords Platform = UxmPlatformKeywords.UxmPlatform;
            /// <summary>
            /// HSL IO keyword
            /// </summary>
            public const EventKeywords Module = UxmPlatformKeywords.Instrument;
        }

        /// <summary> Sample source instance </summary>
        public static InstrumentEventSource Log { get { return instance.Value; } }

        /// <summary>
        /// Dump the connection exchanged in instrument
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">The device in the instrument</param>
        /// <param name="log">The log with the tcpip request and answer</param>
        [Event(EtwInstrumentEvents.Dump, Message = "[{0}:{1}] {2}", Level = EventLevel.Verbose, Keywords = Keywords.Platform | Keywords.Module)]
        public void Dump(string address, string device, string log)
        { WriteEvent(EtwInstrumentEvents.Dump, address, device, log); }

        /// <summary>
        /// The instrument is shutdown abruptly
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        [Event(EtwInstrumentEvents.Disconnected, Message = "[{0}:{1}] Instrument disconnected", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module)]
        public void Disconnected(string address, string device)
        { WriteEvent(EtwInstrumentEvents.Disconnected, address, device); }

        /// <summary>
        /// Executing an the instrument firmware
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="command">String with the command send to instrument</param>
        [Event(EtwInstrumentEvents.ExecuteStart, Message = "[{0}:{1}] Execute command {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Execute)]
        public void ExecuteOperationStart(string address, string device, string command)
        { WriteEvent(EtwInstrumentEvents.ExecuteStart, address, device, command); }

        /// <summary>
        /// Complete of execute an the instrument firmware
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="command">String with the command send to instrument</param>
        [Event(EtwInstrumentEvents.ExecuteEnd, Message = "[{0}:{1}] Executed command {2} END", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Execute)]
        public void ExecuteOperationEnd(string address, string device, string command)
        { WriteEvent(EtwInstrumentEvents.ExecuteEnd, address, device, command); }

        /// <summary>
        /// Query start the instrumento to read data
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="query">String with the command send to instrument</param>
        [Event(EtwInstrumentEvents.QueryStart, Message = "[{0}:{1}] Query Start: {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Query)]
        public void QueryStart(string address, string device, string query)
        { WriteEvent(EtwInstrumentEvents.QueryStart, address, device, query); }

        /// <summary>
        /// Query end the instrumento to read data
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="query">String with the command send to instrument</param>
        /// <param name="rsp">The data read from the instrument</param>
        [Event(EtwInstrumentEvents.QueryEnd, Message = "[{0}:{1}] Query:{2} Response: {3}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module, Task = Tasks.Query)]
        public void QueryEnd(string address, string device, string query, string rsp)
        { WriteEvent(EtwInstrumentEvents.QueryEnd, address, device, query, rsp); }

        /// <summary>
        /// Exception received
        /// </summary>
        /// <param name="address">The instrument address</param>
        /// <param name="device">One device in the instrument. Devices are managed by HislipDevice</param>
        /// <param name="exMsg">The error message of the exception</param>
        [Event(EtwInstrumentEvents.Exception, Message = "[{0}:{1}] Exception : {2}", Level = EventLevel.Informational, Keywords = Keywords.Platform | Keywords.Module)]
        public void Exception(string address, string device, string exMsg)
        { WriteEvent(EtwInstrumentEvents.Exception, address, device, exMsg); }

        #region Privates
        /// <summary>
        /// Lazy creates one shared EventSource the first time Log is read. EventSource names must
        /// be unique within a process, so a single instance is kept.
        /// </summary>
        private static readonly Lazy<InstrumentEventSource> instance = new Lazy<InstrumentEventSource>(() => new InstrumentEventSource());
        #endregion
    }
}
