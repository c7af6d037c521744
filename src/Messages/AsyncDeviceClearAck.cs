namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// AsyncDeviceClearAck message sent from the device to the client
    /// Acknowledge a AsyncDeviceClear and provides device features installed
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class AsyncDeviceClearAck : HiSlipMessage
    {
        /// <summary>
        ///  Bitmap of device features installed
        ///  Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        internal byte FeatureBitmap { get; private set; }

        /// <summary>
        /// Create a AsyncDeviceClearAck message based on the client features installed
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="features">Features installed</param>
        public AsyncDeviceClearAck(byte features)
        {
            // The feature bitmap travels in the header control code, because the message has no
            // payload.
            FeatureBitmap = features;
            header = new MessageHeader();
            header.MessageType = MessageType.AsyncDeviceClearAck;
            header.ControlCode = features;
            header.MessageParameter = 0;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
