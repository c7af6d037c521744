/*
 * Base for both outgoing and decoded messages. Subclasses fill header and data, and Serialize
 * emits the 16-byte header followed by the payload, if there is one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Keysight.HiSlip.Client.Messages
{
	internal class HiSlipMessage
	{
		internal MessageHeader header;
		internal byte[] data;

		internal HiSlipMessage()
		{
			header = null;
			data = null;
		}

		internal HiSlipMessage(MessageHeader header, byte[] data)
		{
			this.header = header;
			this.data = data;
		}

		internal virtual byte[] Serialize()
		{
			var retList = new List<byte>();

			Trace.Assert(header != null);

			retList.AddRange(SerializeHeader());
			if (data != null)
				retList.AddRange(data); // payload

			return retList.ToArray();
		}

		protected byte[] SerializeHeader()
		{
			var bytes = new List<byte>();
			var standardHeader = new byte[]
			{
				Convert.ToByte('H'),
				Convert.ToByte('S'),
				Convert.ToByte(header.MessageType),
				header.ControlCode
			};
			bytes.AddRange(standardHeader);

			var intval = new byte[4];
			// HostToNetworkOrder on the widened value gives eight big-endian bytes whose first
			// four are zero, so copying from index 4 keeps the 32-bit parameter. For example,
			// 0x001100A4 becomes 00 11 00 A4.
			Array.Copy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((long)header.MessageParameter)), 4, 
				intval, 0, 4);
			bytes.AddRange(intval);
			bytes.AddRange(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(Convert.ToInt64(header.PayloadLength))));

			return bytes.ToArray();
		}
	}
}
