namespace Keysight.HiSlip.Client.Messages
{
    /// <summary>
    /// General client protocol fatal error that includes all the error reported by the instrument
    /// Check IEEE 1774-2010, IVI HiSlip protocol (IVI-6.1: HiSlip Protocol) for more details
    /// </summary>
    class ProtocolFatalError
    {
        internal HiSlipFatalErrorCodes code;
        /// <summary>
        /// Create the client protocol fatal error class
        /// </summary>
        /// <param name="c">Device error code received</param>
        internal ProtocolFatalError(HiSlipFatalErrorCodes c)
        {
            // Only the code is stored. This class does not derive from HiSlipMessage.
            code = c;
        }
    }
}
