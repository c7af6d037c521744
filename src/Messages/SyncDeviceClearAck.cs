namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// SyncDeviceClearAck message sent from the device to the client
    /// Acknowledge a SyncDeviceClear and provides device features installed
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class SyncDeviceClearAck : HiSlipMessage
    {
        /// <summary>
        ///  Bitmap of device features installed
        /// </summary>
        internal byte FeatureBitmap { get; private set; }

        /// <summary>
        /// Create a SyncDeviceClearAck message based on the device features installed
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="features">Features installed in the device</param>
        public SyncDeviceClearAck(byte features)
        {
            // The feature bitmap travels in the header control code, because the message has no
            // payload.
            FeatureBitmap = features;
            header = new MessageHeader();
            header.MessageType = MessageType.SyncDeviceClearAck;
            header.ControlCode = features;
            header.MessageParameter = 0;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
