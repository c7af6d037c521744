namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// SyncDeviceClear message sent from the client to the device
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class SyncDeviceClear : HiSlipMessage
    {
        /// <summary>
        /// Features installed
        /// </summary>
        internal byte FeatureBitmap { get; private set; }

        /// <summary>
        /// Initializes the SyncDeviceClear message with features installed in the client
        /// There is no content in the message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="features">The features bitmap</param>
        public SyncDeviceClear(byte features)
        {
            // The feature bitmap travels in the header control code; the message carries no
            // payload.
            FeatureBitmap = features;
            header = new MessageHeader();
            header.MessageType = MessageType.SyncDeviceClearComplete;
            header.ControlCode = features;
            header.MessageParameter = 0;
            header.PayloadLength = 0;
            data = null;
        }
    }
}
