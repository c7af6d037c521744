/*
 * Holds a status byte received on the async channel in answer to a status query; the byte travels
 * in the header's control code with no payload.
 */
namespace Keysight.HiSlip.Client.Messages
{
    class AsyncStatusResponse : HiSlipMessage
    {
        internal byte Status { get; private set; }

        public AsyncStatusResponse(byte status)
        {
            this.Status = status;
            this.header = new MessageHeader();
            this.header.MessageType = MessageType.AsyncStatusResponse;
            // The control code field carries the status byte itself.
            this.header.ControlCode = status;
            this.header.MessageParameter = 0;
            this.header.PayloadLength = 0;
            this.data = null;
        }
    }
}
