/*
 * Enumerates the non-fatal error codes, from unidentified error to message too large.
 */
namespace Keysight.HiSlip.Client.Messages
{
    internal enum HiSlipErrorCodes
    {
        UnidentifiedError = 0,
        UnrecognizedMessageType = 1,
        UnrecognizedControlCode = 2,
        UnrecognizedVendorIdentifiedMessage = 3,
        MessageTooLarge = 4,
    }
}
