using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for async maximum messages exchange.
	/// </summary>
	internal class AsyncMaximumSizeMessage : HiSlipMessage
	{
		/// <summary>
		/// AsyncMaximumSizeMessage constructor.
		/// </summary>
		/// <param name="msgSize">Size of the message in octets.</param>
		internal AsyncMaximumSizeMessage(UInt64 msgSize)
		{
			header = new MessageHeader();
			header.MessageType = MessageType.AsyncMaximumMessageSize;
			header.ControlCode = 0x0;
			header.MessageParameter = 0;
			// The payload is always 8 bytes: the size as a big-endian 64-bit value.
			header.PayloadLength = 0x08;
			data = BitConverter.GetBytes(msgSize);
			// BitConverter follows host order, so reversing gives big-endian on little-endian
			// hosts.
			Array.Reverse(data);
		}
	}
}
