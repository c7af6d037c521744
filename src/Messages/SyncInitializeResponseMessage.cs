/*
 * Carries the server's reply to the sync-channel initialize message: overlap mode, protocol
 * version and session ID.
 */
namespace Keysight.HiSlip.Client.Messages
{
    class SyncInitializeResponseMessage : HiSlipMessage
    {
        /// <summary>
        /// Connect refuses the session when this is true.
        /// </summary>
        internal bool OverlapMode { get; private set; }
        internal ushort ServerProtocolVersion { get; private set; }
        /// <summary>
        /// Connect sends this ID on the async channel so both sockets join the same session.
        /// </summary>
        internal ushort SessionID { get; private set; }

        // The message is generated on the device
        internal SyncInitializeResponseMessage(bool OverlapMode, ushort ServerProtocolVersion, ushort SessionID, byte[] data)
        {
            this.OverlapMode = OverlapMode;
            this.ServerProtocolVersion = ServerProtocolVersion;
            this.SessionID = SessionID;
            this.data = data;
        }
    }
}
