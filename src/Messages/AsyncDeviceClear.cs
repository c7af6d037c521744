namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// AsyncDeviceClear message sent from the client to the device
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class AsyncDeviceClear : HiSlipMessage
    {
        /// <summary>
        /// Initializes an empty AsyncDeviceClear message
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        public AsyncDeviceClear()
        {
            // This message has no control code, parameter or payload, so the header fields are all
            // zero and data is null.
            header = new MessageHeader();
            header.MessageType = MessageType.AsyncDeviceClear;
            header.ControlCode = 0;
            header.MessageParameter = 0;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
