using System;

namespace Keysight.HiSlip.Client.Exceptions
{
	/// <summary>
	/// Base exception class for all HiSlip Driver exceptions.
	/// </summary>
	public class HiSlipException : Exception
	{
		/// <summary>
		/// Reason describes reason of exception.
		/// </summary>
		public HiSlipDriverError Reason { get; private set; }

		/// <summary>
		/// Exception constructor.
		/// </summary>
		public HiSlipException()
		{
			this.Reason = HiSlipDriverError.NoError;
		}

		/// <summary>
		/// Exception constructor.
		/// </summary>
		/// <param name="reason">A HiSlipDriverError value of the reason for the exception.</param>
		public HiSlipException(HiSlipDriverError reason)
		{
			this.Reason = reason;
		}

		/// <summary>
		/// Exception constructor.
		/// </summary>
		/// <param name="message">Exception description.</param>
		/// <param name="args">Arguments</param>
		public HiSlipException(string message, params object[] args)
			: base(string.Format(message, args))
		{
			this.Reason = HiSlipDriverError.NoError;
		}

		/// <summary>
		/// Exception constructor.
		/// </summary>
		/// <param name="reason">A HiSlipDriverError value of the reason for the exception.</param>
		/// <param name="message">Exception description.</param>
		/// <param name="args">Arguments</param>
		public HiSlipException(HiSlipDriverError reason, string message, params object[] args)
			: base(string.Format(message, args))
		{
			this.Reason = reason;
		}

		/// <summary>
		/// Message with reason for exception as text.
		/// </summary>
		public override string Message { get { return base.Message + ". Reason:" + Reason; } }
	}
}
