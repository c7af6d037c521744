using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for status query message exchanges.
	/// </summary>
	internal class AsyncStatusQuery : HiSlipMessage
	{
		/// <summary>
		/// Information if RMT was selected.
		/// </summary>
		internal Boolean RMTDelivered { get; private set; }
		/// <summary>
		/// Message identifier.
		/// </summary>
		internal UInt32 MessageID { get; private set; }
		/// <summary>
		/// AsyncStatusQuery constructor.
		/// </summary>
		/// <param name="RMT">Information if RMT is desired.</param>
		public AsyncStatusQuery(Boolean RMT, UInt32 msgID)
		{
			RMTDelivered = RMT;
			// The single ID 0xFFFFFF00 is replaced by 0xFFFFFEFE; every other ID is sent
			// unchanged.
			if (msgID == 0xFFFFFF00)
			{
				msgID -= 2;
			}
			MessageID = msgID;
			header = new MessageHeader();
			header.MessageType = MessageType.AsyncStatusQuery;
			header.ControlCode = Convert.ToByte(RMT);
			header.MessageParameter = msgID;
			header.PayloadLength = 0x0;
			data = null;
		}
	}
}
