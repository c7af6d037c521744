/*
 * Defines the event source whose events the connection writes for connects, written and read data,
 * status bytes, protocol errors and debug dumps. One instance is created on first use and reached
 * through Log. Each method writes one event with the remote address, the device and a message,
 * under the platform and module keywords; levels range from Verbose for dumps to Error for
 * protocol errors.
 */
namespace Keysight.HiSlip.Client.Logging
{
    using System.Diagnostics.Tracing;
    using System;

    /// <summary>
    /// Listeners enable these events under this provider name.
    /// </summary>
    [EventSource(Name = UxmEventSources.HislipEventSource)]
    internal class HislipEventSource : EventSource
    {   
        public static class Keywords
        {
            public const EventKeywords Platform = UxmPlatformKeywords.UxmPlatform;
            public const EventKeywords Module = UxmPlatformKeywords.HislipDriver;
        }

        /// <summary>
        /// Lazy builds the single instance on first access to Log, with thread-safe creation by
        /// default.
        /// </summary>
        static readonly Lazy<HislipEventSource> Instance = new Lazy<HislipEventSource>(() => 
        {
            return new HislipEventSource();
        });

        public static HislipEventSource Log
        {
            get
            {
                return Instance.Value;
            }
        }

        /// <summary>
        /// The ID in each Event attribute matches the one passed to WriteEvent, and the arguments
        /// follow the method's parameter order, as EventSource requires.
        /// </summary>
        [Event(EtwHislipEvents.Dump, Message = "[{0}:{1}] {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Verbose)]
        public void Dump(string address, string device, string log)
        {
            WriteEvent(EtwHislipEvents.Dump, address, device, log);
        }

        [Event(EtwHislipEvents.ProtocolError, Message = "[{0}:{1}] {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Error)]
        public void ProtocolError(string address, string device, string log)
        {
            WriteEvent(EtwHislipEvents.ProtocolError, address, device, log);
        }

        [Event(EtwHislipEvents.WriteData, Message = "[{0}:{1}] Write : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void WriteData(string address, string device, string buffer)
        {
            WriteEvent(EtwHislipEvents.WriteData, address, device, buffer);
        }

        [Event(EtwHislipEvents.ReadData, Message = "[{0}:{1}] Read : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void ReadData(string address, string device, string buffer)
        {
            WriteEvent(EtwHislipEvents.ReadData, address, device, buffer);
        }

        [Event(EtwHislipEvents.ReadStb, Message = "[{0}:{1}] Read STB : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void ReadStb(string address, string device, uint stb)
        {
            // The status byte from ReadSTB is widened to uint for this event.
            WriteEvent(EtwHislipEvents.ReadStb, address, device, stb);
        }

        [Event(EtwHislipEvents.UnhandedException, Message = "[{0}:{1}] Unhanded Exception : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void UnhandedException(string address, string device, string exLog)
        {
            WriteEvent(EtwHislipEvents.UnhandedException, address, device, exLog);
        }

        [Event(EtwHislipEvents.Connect, Message = "[{0}:{1}] Start connection", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void Connect(string address, string device)
        {
            WriteEvent(EtwHislipEvents.Connect, address, device);
        }
    }
}
