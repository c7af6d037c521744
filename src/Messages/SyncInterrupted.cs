namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// SyncInterrupted message sent from the device to the client
    /// Return the different status of the current operation that can be Complete (T, error status=0), in Error (T,error status!=0)
    /// or NoOperation (F). Check in HiSlipStatusBytes class for status terminology.
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class SyncInterrupted : HiSlipMessage
    {
        /// <summary>
        /// Message ID provided from the client
        /// </summary>
        internal uint MessageID { get; private set; }

        /// <summary>
        /// Create the SyncInterrupted message
        /// Check in the class HiSlipStatusByte for status information
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="msgID">The init message id provided by the client</param>
        public SyncInterrupted(uint msgID)
        {
            MessageID = msgID;
            header = new MessageHeader();
            header.MessageType = MessageType.SyncInterrupted;
            header.ControlCode = 0;
            // The message id travels in the header message parameter, because the message has no
            // payload.
            header.MessageParameter = msgID;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
