/*
 * Enumerates HiSlip message types as explicit byte values from 0 to 25, so each fits in one byte.
 * The Sync and Async prefixes name the channel a type travels on, and most requests sit directly
 * before their responses.
 */
namespace Keysight.HiSlip.Client.Messages
{
    using Keysight.HiSlip.Client.Exceptions;
    using Keysight.HiSlip.Client.Logging;

    /// <summary>
    /// Provides definitions to known HiSlip message types
    /// </summary>
    internal enum MessageType : byte
    {
        SyncInitialize = 0,
        SyncInitializeResponse = 1,
        SyncFatalError = 2,
        SyncError = 3,
        AsyncLock = 4,
        AsyncLockResponse = 5,
        SyncData = 6,
        SyncDataEnd = 7,
        SyncDeviceClearComplete = 8,
        SyncDeviceClearAck = 9,
        AsyncRemoteLocalControl = 10,
        AsyncRemoteLocalResponse = 11,
        SyncTrigger = 12,
        SyncInterrupted = 13,
        AsyncInterrupted = 14,
        AsyncMaximumMessageSize = 15,
        AsyncMaximumMessageSizeResponse = 16,
        /// <summary>
        /// The async initialization pair sits at 17 and 18, well away from SyncInitialize at 0.
        /// </summary>
        AsyncInitialize = 17,
        AsyncInitializeResponse = 18,
        AsyncDeviceClear = 19,
        AsyncServiceRequest = 20,
        AsyncStatusQuery = 21,
        AsyncStatusResponse = 22,
        AsyncDeviceClearAck = 23,
        AsyncLockInfo = 24,
        AsyncLockInfoResponse = 25,
    }
}
