using System;
using System.Diagnostics;
using System.Linq;
using Keysight.HiSlip.Client.Exceptions;

namespace Keysight.HiSlip.Client.Scpi
{
	/// <summary>
	/// Operation for queries.
	/// </summary>
	internal sealed class SCPIQueryOperation : SCPIOperation
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="timeout">Timeout in miliseconds.</param>
		public SCPIQueryOperation(int timeout)
			: base(timeout)
		{
		}
		
		/// <summary>
		/// Analyzes STB register of the device if operation is finished.
		/// </summary>
		/// <param name="currentRegState">Current states of the device registers.</param>
		/// <returns>True if the operation is finished.</returns>
		public override Boolean GenerateOperationResult(SCPIRegisterReader currentRegState)
		{
			try
			{
				var stb = currentRegState.GetRegister(SCPIRegisterId.STB);

				// STB bit 4 (0x10) means output is available, and it is checked before the error bit.
				if ((stb & 0x10) == 0x10)
				{ 
					this.messageOutput = currentRegState.OutputBuffer;
					this.OperationFinished.Set();
					return true;
				} 
			
				if ((stb & 0x20) == 0x20)
				{ 
					var esrValue = currentRegState.GetRegister(SCPIRegisterId.ESR);
					var messageErrors = string.Join(";",
						currentRegState.GetErrorQueue().Where(s => !s.Contains("-800")));
					
					// QueryError, then ExecutionError, then CommandError are checked in turn, so
					// the last bit set wins.
					if ((esrValue & 0x4) == 0x4)
					{
						OperationError = new SCPIException(SCPIDriverError.QueryError, messageErrors);
					}
					
					if ((esrValue & 0x10) == 0x10)
					{
						OperationError = new SCPIException(SCPIDriverError.ExecutionError, messageErrors);
					}
					
					if ((esrValue & 0x20) == 0x20)
					{
						OperationError = new SCPIException(SCPIDriverError.CommandError, messageErrors);
					}
					
					// An error-summary STB finishes the operation only when an ESR error bit
					// matched; otherwise the reply is still awaited.
					if (OperationError != null)
					{
						this.OperationFinished.Set();

						return true;
					}
				}
			
				return false;
			}
			catch (TimeoutException ex)
			{
				Trace.TraceError("SCPIQueryOperation::GenerateOperationResult() TimeoutException exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				return true;
			}
			catch (HiSlipException ex)
			{
				Trace.TraceError("SCPIQueryOperation::GenerateOperationResult() HiSlipException exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				return true;
			}
			catch (Exception ex)
			{
				Trace.TraceError("SCPIQueryOperation::GenerateOperationResult() Unhandled exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				throw;
			}
		}
	}
}
