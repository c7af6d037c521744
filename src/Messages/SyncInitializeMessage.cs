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
			// The length counts characters, which matches the UTF-8 byte count only for ASCII
			// device names.
			header.PayloadLength = (UInt64)device.Length;
			data = Encoding.UTF8.GetBytes(device);
		}
	}
}
