/*
 * Defines event keywords that let listeners enable platform, HiSlip driver, instrument, service
 * host or test service events separately, or several at once through bitwise OR.
 */
using System.Diagnostics.Tracing;

namespace Keysight.HiSlip.Client.Logging
{
    /// <summary>
    /// Keywords are bit flags, one distinct bit each.
    /// </summary>
    internal static class UxmPlatformKeywords
    {
        public const EventKeywords UxmPlatform = (EventKeywords)1;
        public const EventKeywords HislipDriver = (EventKeywords)2;
        public const EventKeywords Instrument = (EventKeywords)4;
        public const EventKeywords ServiceHost = (EventKeywords)8;
        public const EventKeywords TestService = (EventKeywords)16;
    }
}
