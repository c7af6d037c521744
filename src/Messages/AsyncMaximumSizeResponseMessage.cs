using System;

namespace Keysight.HiSlip.Client.Messages
{
    class AsyncMaximumSizeResponseMessage : HiSlipMessage
    {
        // amount of bytes in total the client is willing to receive when sending a message to 
        // the device (i.e. setting a command)
        internal ulong MaximumMessageSize { get; private set; }

        // The message is generated on the device
        internal AsyncMaximumSizeResponseMessage(ulong msgSize)
        {
            // Connect takes this as ServerMaxMessageSize, the chunk size Write uses.
            MaximumMessageSize = msgSize;

            this.header = new MessageHeader();
            this.header.MessageType = MessageType.AsyncMaximumMessageSizeResponse;
            this.header.ControlCode = 0;
            this.header.MessageParameter = 0;
            this.header.PayloadLength = 8; // sizeof(uint64_t)
            // On a little-endian host, 2048 becomes 00 00 00 00 00 00 08 00 after the reverse.
            this.data = BitConverter.GetBytes(msgSize);
            // big-endian on the wire, as in AsyncMaximumSizeMessage
            Array.Reverse(this.data);
        }
    }
}
