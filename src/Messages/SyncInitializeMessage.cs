using System;
using System.Text;
namespace Keysight.HiSlip.Client.Messages
{
	internal class SyncInitializeMessage : HiSlipMessage
	{
		public SyncInitializeMessage(string device)
		{
			// Header fields are set before the payload so the length describes the device string
			// passed in.
			header = new MessageHeader();
			header.MessageType = MessageType.SyncInitialize;
			header.ControlCode = 0;
			header.MessageParameter = 0x001100A4;
			// The length counts the UTF-8 bytes of the device name.
			header.PayloadLength = (UInt64)Encoding.UTF8.GetByteCount(device);
			data = Encoding.UTF8.GetBytes(device);
		}
	}
}
