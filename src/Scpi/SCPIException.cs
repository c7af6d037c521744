using System;
using System.Linq;

namespace Keysight.HiSlip.Client.Scpi
{
	/// <summary>
	/// Base exception class for SCPI errors.
	/// </summary>
	[System.Serializable]
	public class SCPIException : Exception
	{
		/// <summary>
		/// SCPI Error code.
		/// </summary>
		public SCPIDriverError Reason { get; }
		/// <summary>
		/// Name of the register.
		/// </summary>
		public string RegisterName { get; }
		/// <summary>
		/// Value of the register.
		/// </summary>
		public int RegisterValue { get; }
		/// <summary>
		/// Queue error.
		/// </summary>
		public string InstrumentErrorQueue { get; }
		/// <summary>
		/// The error code as defined by SCIP standard.
		/// </summary>
		public int ErrorCode { get; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public SCPIException() : base()
		{
			this.Reason = SCPIDriverError.Unknown;
			this.RegisterName = string.Empty;
			this.RegisterValue = 0;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reason">Error code.</param>
		public SCPIException(SCPIDriverError reason)
		{
			this.Reason = reason;
			this.RegisterValue = 0;
			this.RegisterName = "";
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reason">Error code.</param>
		/// <param name="inner">Exception to be encapsulated.</param>
		public SCPIException(SCPIDriverError reason, Exception inner)
			: base(string.Empty, inner)
		{
			this.Reason = reason;
			this.RegisterName = "";
			this.RegisterValue = 0;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reason">Error code.</param>
		/// <param name="msg">Exception details.</param>
		/// <param name="inner">Exception to be encapsulated.</param>
		public SCPIException(SCPIDriverError reason, string msg, Exception inner)
			: base(msg.Substring(msg.IndexOf(';') + 1), inner)
		{
			this.Reason = reason;
			this.InstrumentErrorQueue = msg;
			// A message that does not begin with an error code, including an empty one, gives 0.
			this.ErrorCode = Int32.TryParse(msg.Split(',').First(), out int code) ? code : 0;
			this.RegisterName = "";
			this.RegisterValue = 0;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reason">Error code.</param>
		/// <param name="msg">Exception details.</param>
		/// <param name="args">Arguments.</param>
		public SCPIException(SCPIDriverError reason, string msg, params object[] args)
			: base(string.Format(msg.Substring(msg.IndexOf(';') + 1), args))
		{
			this.Reason = reason;
			this.InstrumentErrorQueue = string.Format(msg, args);
			this.ErrorCode = Int32.TryParse(msg.Split(',').First(), out int code) ? code : 0;
			this.RegisterValue = 0;
			this.RegisterName = "";
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inner">Exception to be encapsulated.</param>		
		/// <param name="reason">Error code.</param>
		/// <param name="msg">Exception details.</param>
		/// <param name="args">Arguments.</param>
		public SCPIException(Exception inner, SCPIDriverError reason, string msg, params object[] args)
			: base(string.Format(msg.Substring(msg.IndexOf(';') + 1), args), inner)
		{
			this.Reason = reason;
			this.InstrumentErrorQueue = string.Format(msg, args);
			this.ErrorCode = Int32.TryParse(msg.Split(',').First(), out int code) ? code : 0;
			this.RegisterName = "";
			this.RegisterValue = 0;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reason">Error code.</param>
		/// <param name="regName">Name of a register.</param>		
		/// <param name="regValue">Value of a register.</param>
		/// <param name="msg">Exception details.</param>
		/// <param name="args">Arguments.</param>
		public SCPIException(SCPIDriverError reason, string regName, int regValue,
			string msg, params object[] args)
			: base(string.Format(msg.Substring(msg.IndexOf(';') + 1), args))
		{
			this.Reason = reason;
			this.InstrumentErrorQueue = string.Format(msg, args);
			this.ErrorCode = Int32.TryParse(msg.Split(',').First(), out int code) ? code : 0;
			this.RegisterValue = regValue;
			this.RegisterName = regName;
		}

		/// <summary>
		/// Message for this exception.
		/// </summary>
		public override string Message
		{
			get
			{
				if (string.IsNullOrEmpty(this.RegisterName))
				{
					return string.Format(
						"{0} Reason: {1}",
						base.Message,
						this.Reason);
				}

				return string.Format(
					"{0} Reason: {1} [{2}: {3}]",
					base.Message,
					this.Reason,
					this.RegisterName,
					this.RegisterValue);
			}
		}
	}
}
