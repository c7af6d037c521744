using System;

namespace Keysight.HiSlip.Client.Exceptions
{
    /// <summary>
    /// Represents an HiSlipConnectionException
    /// </summary>
    internal class HiSlipConnectionException : Exception
    {
        /// <summary>
        /// NoError unless a constructor is given a reason.
        /// </summary>
        internal HiSlipDriverError Reason { get; set; }
        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipConnectionException"/> class.
        /// </summary>
        public HiSlipConnectionException() : base()
        {
            this.Reason = HiSlipDriverError.NoError;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipConnectionException"/> class.
        /// </summary>
        /// <param name="reason">the hislip driver error reason</param>
        public HiSlipConnectionException(HiSlipDriverError reason) : base()
        {
            this.Reason = reason;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipConnectionException"/> class.
        /// </summary>
        /// <param name="message">A formed message as result of the error</param> 
        public HiSlipConnectionException(string message, params object[] args) : base(string.Format(message, args))
        {
            this.Reason = HiSlipDriverError.NoError;
        }


        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipConnectionException"/> class.
        /// </summary>
        /// <param name="message">A formed message as result of the error</param> 
        /// <param name="reason">the hislip driver error reason</param>
        public HiSlipConnectionException(HiSlipDriverError reason, string message, params object[] args) : base(string.Format(message, args))
        {
            this.Reason = reason;
        }
    }
}
