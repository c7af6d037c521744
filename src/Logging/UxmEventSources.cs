/*
 * Holds the event source names for the HiSlip driver, instrument, services host and test services
 * logging sources.
 */
namespace Keysight.HiSlip.Client.Logging
{
    internal static class UxmEventSources
    {
        public const string HislipEventSource = "Keysight-Uxm-Platform-Hislip";
        public const string InstrumentEventSource = "Keysight-Uxm-Platform-Instrument";
        public const string ServicesHostEventSource = "Keysight-Uxm-Platform-ServicesHost";
        public const string TestServicesEventSource = "Keysight-Uxm-Platform-TestServices";
    }
}
