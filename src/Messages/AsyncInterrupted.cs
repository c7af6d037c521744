namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// AsyncInterrupted message sent from the device to the client
    /// Return the different status of the current operation that can be Complete (T, error status=0), in Error (T,error status!=0)
    /// or NoOperation (F), check Error status terminology in class HiSlipStatusBytes
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class AsyncInterrupted : HiSlipMessage
    {
        /// <summary>
        /// Message ID provided from the client
        /// </summary>
        internal uint MessageID { get; private set; }

        /// <summary>
        /// Create the AsyncInterrupted message
        /// Check in the class HiSlipStatusByte for status information
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="msgID">The init message id provided by the client</param>
        public AsyncInterrupted(uint msgID)
        {
            // The message id travels in the header message parameter, because the message has no
            // payload.
            MessageID = msgID;
            header = new MessageHeader();
            header.MessageType = MessageType.AsyncInterrupted;
            header.ControlCode = 0;
            header.MessageParameter = msgID;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
