namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// General client protocol error that includes all the error reported by the instrument
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class ProtocolError : HiSlipMessage
    {
        internal HiSlipErrorCodes code;
        /// <summary>
        /// Create the client protocol error class
        /// </summary>
        /// <param name="c">Device error code received</param>
        internal ProtocolError(HiSlipErrorCodes c)
        {
            // Only the code is stored; the header and data fields are not set here.
            code = c;
        }
    }
}
