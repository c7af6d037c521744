namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// AsyncInitializeResponse message.
    /// Parameters:
    ///     VendorID: 16-bit Vendor ID. 
    /// </summary>
    internal class AsyncInitializeResponseMessage : HiSlipMessage
    {
        /// <summary>
        /// 16-bit Vendor ID.
        /// </summary>
        internal ushort VendorID { get; private set; }

        /// <summary>
        /// AsyncInitializeResponse message contructor.
        /// </summary>
        /// <param name="vendorID">16-bit Vendor ID.</param>
        internal AsyncInitializeResponseMessage(ushort vendorID)
        {
            VendorID = vendorID;

            header = new MessageHeader();
            header.MessageType = MessageType.AsyncInitializeResponse;
            header.ControlCode = 0x0;
            header.MessageParameter = vendorID;
            header.PayloadLength = 0x0;
            data = null;
        }
    }
}
