namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for async service request messages exchange.
	/// </summary>
	internal class AsyncServiceRequestMessage : HiSlipMessage
	{
		/// <summary>
		/// Status byte.
		/// </summary>
		internal byte StatusByte { get; private set; }
		/// <summary>
		/// AsyncServiceRequestMessage constructor.
		/// </summary>
		/// <param name="status">Status giving additional explanation.</param>
		internal AsyncServiceRequestMessage(byte status)
		{
			StatusByte = status;
			header = new MessageHeader();
			header.ControlCode = status;
			header.MessageType = MessageType.AsyncServiceRequest;
			header.MessageParameter = 0x0;
			header.PayloadLength = 0;
			data = null;
		}
	}
}
