using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for trigger messages exchange.
	/// </summary>
	internal class TriggerMessage : HiSlipMessage
	{
		/// <summary>
		/// Information if RMT is active.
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
		/// Trigger message constructor.
		/// </summary>
		/// <param name="RMT">Information if RMT is active.</param>
		/// <param name="msgID">Message identifier.</param>
		internal TriggerMessage(Boolean RMT, UInt32 msgID)
		{
			RMTdelivered = RMT;
			MessageID = msgID;
			header = new MessageHeader();
			header.MessageType = MessageType.SyncTrigger;
			header.ControlCode = Convert.ToByte(RMT);
			header.MessageParameter = msgID;
			header.PayloadLength = 0x0;
			data = null;
		}
	}
}
