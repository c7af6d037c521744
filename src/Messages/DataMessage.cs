using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for data messages exchange.
	/// </summary>
	internal class DataMessage : HiSlipMessage
	{
		/// <summary>
		/// Information if RMT was selected.
		/// </summary>
		internal Boolean RMTdelivered { get; private set; }
		/// <summary>
		/// Message identifier.
		/// </summary>
		internal UInt32 MessageID { get; private set; }
		/// <summary>
		/// Size of the payload data in octets.
		/// </summary>
		internal UInt64 PayloadSize { get; private set; }

		/// <summary>
		/// DataMessage constructor.
		/// </summary>
		/// <param name="RMT">Information if RMT was selected.</param>
		/// <param name="msgID">Message identifier.</param>
		/// <param name="payloadSize">Size of the payload message.</param>
		/// <param name="payload">Payload data.</param>
		internal DataMessage(Boolean RMT, UInt32 msgID, UInt64 payloadSize, Byte[] payload)
		{
			RMTdelivered = RMT;
			MessageID = msgID;
			PayloadSize = payloadSize;

			header = new MessageHeader();
			header.MessageType = MessageType.SyncData;
			// The RMT flag travels as control code 1 or 0.
			header.ControlCode = Convert.ToByte(RMT);
			header.MessageParameter = msgID;
			header.PayloadLength = payloadSize;
			data = payload;
		}
	}
}
