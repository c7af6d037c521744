namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// Asynchronous initialization.
    /// Parameters:
    ///     SessionID: 16-bit session ID.
    /// </summary>
    internal class AsyncInitializeMessage : HiSlipMessage
    {
        /// <summary>
        /// 16-bit session ID.
        /// </summary>
        internal ushort SessionID { get; private set; }

        /// <summary>
        /// Asynchronouse initializaiton constructor.
        /// </summary>
        /// <param name="sessionID">16-bit session ID.</param>
        public AsyncInitializeMessage(ushort sessionID)
        {
            SessionID = sessionID;

            header = new MessageHeader();
            header.MessageType = MessageType.AsyncInitialize;
            header.ControlCode = 0x0;
            // Only the low 16 bits of the parameter carry the session ID.
            header.MessageParameter = 0xFFFFu & sessionID;
            header.PayloadLength = 0x0;
            data = null;
        }
    }
}
