namespace Keysight.HiSlip.Client.Logging
{
    using System.Diagnostics.Tracing;
    using System;

    [EventSource(Name = "Keysight-Uxm-Platform-Hislip")]
    internal class HislipEventSource : EventSource
    {   
        public static class Keywords
        {
            public const EventKeywords Platform = (EventKeywords)(1 << 0);
            public const EventKeywords Module = (EventKeywords)(1 << 1);
        }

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

        [Event(1, Message = "[{0}:{1}] {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Verbose)]
        public void Dump(string address, string device, string log)
        {
            WriteEvent(1, address, device, log);
        }

        [Event(2, Message = "[{0}:{1}] {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Error)]
        public void ProtocolError(string address, string device, string log)
        {
            WriteEvent(2, address, device, log);
        }

        [Event(3, Message = "[{0}:{1}] Write : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void WriteData(string address, string device, string buffer)
        {
            WriteEvent(3, address, device, buffer);
        }

        [Event(4, Message = "[{0}:{1}] Read : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void ReadData(string address, string device, string buffer)
        {
            WriteEvent(4, address, device, buffer);
        }

        [Event(5, Message = "[{0}:{1}] Read STB : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void ReadStb(string address, string device, uint stb)
        {
            WriteEvent(5, address, device, stb);
        }

        [Event(6, Message = "[{0}:{1}] Unhanded Exception : {2}", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void UnhandedException(string address, string device, string exLog)
        {
            WriteEvent(6, address, device, exLog);
        }

        [Event(7, Message = "[{0}:{1}] Start connection", Keywords = Keywords.Platform | Keywords.Module, Level = EventLevel.Informational)]
        public void Connect(string address, string device)
        {
            WriteEvent(7, address, device);
        }
    }
}
