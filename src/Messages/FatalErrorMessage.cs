using System;
using System.Text;

namespace Keysight.HiSlip.Client.Messages
{
    using Exceptions;

    /// <summary>
    /// FatalErrorMessage sent from the server to the client
    /// Specify the status for a message sent from the client to the device
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class FatalErrorMessage : HiSlipMessage
    {
        /// <summary>
        /// Error code indicating the different device errors
        /// It is a enumeration of the different error code defined in the IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol)
        /// </summary>
        internal HiSlipFatalErrorCodes ErrorCode { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        internal String Message { get; set; }

        /// <summary>
        /// Create a Fatal Error message with the error code and descriptive message
        /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="message">Error description</param>
        internal FatalErrorMessage(HiSlipFatalErrorCodes code, string message)
        {
            ErrorCode = code;
            Message = message;
            header = new MessageHeader();
            header.MessageType = MessageType.SyncFatalError;
            // Convert.ToByte throws OverflowException if the code's numeric value is above 255.
            header.ControlCode = Convert.ToByte(code);
            header.MessageParameter = 0;
            // The length counts the UTF-8 bytes that data holds. A null message throws here.
            header.PayloadLength = (UInt64)Encoding.UTF8.GetByteCount(message);
            data = Encoding.UTF8.GetBytes(message);
        }
    }
}
