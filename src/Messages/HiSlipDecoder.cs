/*
 * Turns received bytes into message objects in two steps: DecodeHeader parses the fixed 16-byte
 * header, then Decode uses the header's type to build the matching HiSlipMessage subclass from the
 * payload. Multi-byte fields arrive big-endian, so on little-endian hosts both methods reverse
 * bytes in place and change the caller's arrays.
 */
using System;

namespace Keysight.HiSlip.Client.Messages
{
	/// <summary>
	/// Provides methods for decoding HiSlip messages.
	/// </summary>
	internal static class HiSlipDecoder
	{
		/// <summary>
		/// Decodes message header.
		/// </summary>
		internal static int DecodeHeader(byte[] data, out MessageHeader ret)
		{
			// The out value is created before the check, so it is non-null even when -1 is
			// returned for a buffer that does not start with 'H','S'.
			ret = new MessageHeader();

			if (data[0] != 'H' || data[1] != 'S')
			{
				return -1;
			}

			ret.MessageType = (MessageType)data[2];
			ret.ControlCode = data[3];

			if (BitConverter.IsLittleEndian)
			{
				// Puts the big-endian parameter and length into host order. For bytes 00 00 00 05
				// at offset 4, the parameter read next is 5.
				Array.Reverse(data, 4, 4);
				Array.Reverse(data, 8, 8);
			}

			ret.MessageParameter = BitConverter.ToUInt32(data, 4);
			ret.PayloadLength = BitConverter.ToUInt64(data, 8);

			return 0;
		}

		/// <summary>
		/// Decodes the message.
		/// </summary>
		internal static HiSlipMessage Decode(MessageHeader header, Byte[] data)
		{
			switch (header.MessageType)
			{
				case MessageType.SyncInitializeResponse:
					var overlapMode = Convert.ToBoolean(header.ControlCode);
					// The upper 16 bits carry the server's protocol version, the lower 16 bits the
					// session ID.
					var protocolVersion = Convert.ToUInt16(header.MessageParameter >> 16);
					// For a parameter of 0x01000003 this gives protocol version 0x0100 and session
					// ID 3.
					var sessionID = Convert.ToUInt16(header.MessageParameter & 0x0000FFFF);
					return new SyncInitializeResponseMessage(overlapMode, protocolVersion, sessionID, data);

				case MessageType.AsyncInitializeResponse:
					// The lower 16 bits carry the server's vendor ID.
					return new AsyncInitializeResponseMessage((UInt16)(0xFFFF & header.MessageParameter));

				case MessageType.AsyncInterrupted:
					return new AsyncInterrupted(header.MessageParameter);

				case MessageType.SyncInterrupted:
					return new SyncInterrupted(header.MessageParameter);

				case MessageType.AsyncMaximumMessageSizeResponse:
					if (BitConverter.IsLittleEndian)
					{
						// Reversing the whole payload and then reading its first eight bytes gives
						// the size only when the payload is exactly eight bytes long.
						Array.Reverse(data);
					}
					return new AsyncMaximumSizeResponseMessage(BitConverter.ToUInt64(data, 0));

				case MessageType.SyncError:
					return new ErrorMessage((HiSlipErrorCodes)header.ControlCode, System.Text.Encoding.UTF8.GetString(data));

				case MessageType.SyncFatalError:
					return new FatalErrorMessage((HiSlipFatalErrorCodes)header.ControlCode, System.Text.Encoding.UTF8.GetString(data));

				case MessageType.AsyncServiceRequest:
					return new AsyncServiceRequestMessage(header.ControlCode);

				case MessageType.SyncData:
					// Incoming data messages are built with RMT false, and the header's control
					// code is not read.
					return new DataMessage(false, header.MessageParameter, header.PayloadLength, data);

				case MessageType.SyncDataEnd:
					return new DataEndMessage(false, header.MessageParameter, header.PayloadLength, data);

				case MessageType.AsyncStatusResponse:
					return new AsyncStatusResponse(header.ControlCode);

				case MessageType.SyncDeviceClearAck:
					return new SyncDeviceClearAck(header.ControlCode);

				case MessageType.AsyncDeviceClearAck:
					return new AsyncDeviceClearAck(header.ControlCode);

				default:
					if ((byte)header.MessageType >= 128)
					{
						return new ProtocolError(HiSlipErrorCodes.UnrecognizedVendorIdentifiedMessage);
					}
					else
					{
						return new ProtocolError(HiSlipErrorCodes.UnrecognizedMessageType);
					}
			}
		}
	}
}
