using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides HiSlip message header functionality.
	/// </summary>
	internal class MessageHeader
	{
		internal MessageType MessageType;
		internal byte ControlCode;
		internal UInt32 MessageParameter;
		internal UInt64 PayloadLength;

		/// <summary>
		/// MessageHeader constructor
		/// </summary>
		internal MessageHeader()
		{
		}
	}
}
