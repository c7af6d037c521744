using System;
using System.Collections.Generic;

namespace Keysight.HiSlip.Client.Scpi
{
	/// <summary>
	/// Class used for reading SCPI registers safely and caching the results.
	/// </summary>
	public class SCPIRegisterReader
	{
		/// <summary>
		/// HiSlipConnection object
		/// </summary>
		private IHiSlipDriver connection;
		/// <summary>
		/// List with registers.
		/// </summary>
		private Dictionary<SCPIRegisterId, SCPIRegister> registers;
		/// <summary>
		/// String output read from the device.
		/// </summary>
		private string outputBuffer;
		/// <summary>
		/// Error queue
		/// </summary>
		private string[] errorQueue;

		/// <summary>
		/// Output buffer
		/// </summary>
		internal string OutputBuffer
		{
			get
			{
				if (outputBuffer == null)
				{
					// Read lazily, once per Reset cycle, so later calls return the cached text.
					outputBuffer = this.connection.Read(DEFAULT_TIMEOUT);
				}
				return outputBuffer;
			}
		}
		
		private int DEFAULT_TIMEOUT = 4000;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connection">HiSlipConnection object.</param>
		/// <param name="stb">Value of STB register.</param>
		public SCPIRegisterReader(IHiSlipDriver connection, UInt32 stb)
		{
			this.connection = connection;
			outputBuffer = null;
			registers = new Dictionary<SCPIRegisterId, SCPIRegister>();
			// STB is seeded from the value passed in, so it is not queried again until Reset.
			registers.Add(SCPIRegisterId.STB, new SCPIRegister(null, "*STB?"));
			registers[SCPIRegisterId.STB].SetValue(stb);
			registers.Add(SCPIRegisterId.ESR, new SCPIRegister("*ESR?", null));
			registers.Add(SCPIRegisterId.QUES, new SCPIRegister("STATus:QUES:EVENt?", "COND?"));
			registers.Add(SCPIRegisterId.OPER, new SCPIRegister("STATus:OPER:EVENt?", "COND?"));
		}

		/// <summary>
		/// Gets value of a specified register
		/// </summary>
		/// <param name="id">Register identificator.</param>
		/// <returns>Register value.</returns>
		public UInt32 GetRegister(SCPIRegisterId id)
		{
			// Each register is queried at most once between Reset calls.
			if (!registers[id].Updated)
			{
				string value = this.connection.WriteAndRead(registers[id].Command, DEFAULT_TIMEOUT);
				registers[id].SetValue(value);
			}

			return registers[id].Value;
		}
		
		/// <summary>
		/// Gets the SCPI error queue of the device.
		/// </summary>
		/// <returns>Error queue as a string array.</returns>
		public string[] GetErrorQueue()
		{
			if (errorQueue != null)
			{
				return errorQueue;
			}

			string message = this.connection.WriteAndRead("SYST:ERR:ALL?", DEFAULT_TIMEOUT);

			// A lone "no error" or "operation complete" reply is kept whole; otherwise entries are
			// split on ';'.
			if (message.CompareTo("0, No error") == 0
				|| message.CompareTo("-800, Operation Complete") == 0)
			{
				errorQueue = new[] {message};
			}
			else
			{
				errorQueue = message.Split(';');
			}

			return errorQueue;
		}

		/// <summary>
		/// Invalidates all register caches.
		/// </summary>
		public void Reset()
		{
			// The error queue is not cleared here and stays cached for this reader.
			outputBuffer = null;

			foreach (SCPIRegister reg in registers.Values)
			{
				reg.Reset();
			}
		}
	}
}
