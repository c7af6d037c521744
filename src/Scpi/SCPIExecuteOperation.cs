/*
 * Decides whether a command sent to the instrument has finished by reading the status byte and,
 * when its event-summary bit 0x20 is set, the standard event register. Register values and the
 * error queue come from SCPIRegisterReader, which may query the instrument to get them. The result
 * is published through OperationError and the OperationFinished signal that WaitOperationComplete
 * waits on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Keysight.HiSlip.Client.Exceptions;

namespace Keysight.HiSlip.Client.Scpi
{
	/// <summary>
	/// Provides functionality for test execution
	/// </summary>
	internal sealed class SCPIExecuteOperation : SCPIOperation
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="timeout">Timeout expressed in miliseconds.</param>
		public SCPIExecuteOperation(int timeout)
			: base(timeout)
		{
		}
		
		/// <summary>
		/// Analyzes the message responded from the instrument.
		/// </summary>
		/// <param name="currentRegState">Current state of register.</param>
		/// <returns>True if the operation is finished.</returns>
		public override Boolean GenerateOperationResult(SCPIRegisterReader currentRegState)
		{
			try
			{
				var stb = currentRegState.GetRegister(SCPIRegisterId.STB);
				
				if ((stb & 0x20) > 0U)
				{
					uint esrValue = currentRegState.GetRegister(SCPIRegisterId.ESR);

					// The execution (0x10) and command (0x20) error bits record an error but do
					// not finish the operation; only the operation-complete bit 0x01 does. When
					// both error bits are set, CommandError wins because it is checked last.
					if ((esrValue & 0x10) > 0U)
					{
						var messageErrors = string.Join(";",
							currentRegState.GetErrorQueue().Where(s => !s.Contains("-800")));

						OperationError = new SCPIException(SCPIDriverError.ExecutionError, messageErrors);
					}
					
					if ((esrValue & 0x20) > 0U)
					{
						var messageErrors = string.Join(";",
							currentRegState.GetErrorQueue().Where(s => !s.Contains("-800")));

						OperationError = new SCPIException(SCPIDriverError.CommandError, messageErrors);
					}
					
					if ((esrValue & 0x01) > 0U)
					{
						this.OperationFinished.Set();
						return true;
					}
				}
				
				return false;
			}
			catch (TimeoutException ex)
			{
				Trace.TraceError("SCPIExecuteOperation::GenerateOperationResult() TimeoutException exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				return true;
			}
			catch (HiSlipException ex)
			{
				Trace.TraceError("SCPIExecuteOperation::GenerateOperationResult() HiSlipException exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				return true;
			}
			catch (Exception ex)
			{
				// Other exceptions still release the waiter with the error before being rethrown
				// to the caller.
				Trace.TraceError("SCPIExecuteOperation::GenerateOperationResult() Unhandled exception {0}", ex);
				OperationError = ex;
				this.OperationFinished.Set();
				throw;
			}
		}
	}
}
