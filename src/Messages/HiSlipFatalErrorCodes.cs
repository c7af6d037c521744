/*
 * Enumerates fatal error codes, such as a malformed header or too many clients, numbered from
 * zero.
 */
namespace Keysight.HiSlip.Client.Messages
{
    internal enum HiSlipFatalErrorCodes
    {
        UndentifiedError = 0,
        PoorlyFormedMessageHeader = 1,
        AttemptToUseConnectionWithoutBothChannelsEstablished = 2,
        InvalidInitializationSequence = 3,
        MaximumNumberOfClientExceeded = 4
    }
}
