using System;

namespace Keysight.HiSlip.Client.Instruments
{
    /// <summary>
    /// Wraps common HiSlip driver methods
    /// </summary>
    public interface ISynchronizedInstrument : ICloneable, IDisposable
    {
        /// <summary>
        /// Gets the address of the instrument
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets the device of the instrument
        /// </summary>
        string Device { get; }

        /// <summary>
        /// Gets a value indicating whether the connection to the instrument is established and open.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Opens the connection to the instrument
        /// </summary>
        void Connect();

        /// <summary>
        /// Closes the connection to instrument
        /// </summary>
        void Disconnect();


        /// <summary>
        /// Execute an unsolicited command in the instrument (ie No response is expected), this method adds *OPC at the end of the command. Default timeout is used
        /// </summary>
        /// <param name="command">The command to be executed</param>
        void Command(string command);

        /// <summary>
        /// Execute an unsolicited command to the instrument (ie No response is expected), , this method adds *OPC at the end of the command using timeOut
        /// </summary>
        /// <param name="command">The command to execute</param>
        /// <param name="timeOut">The maximum time (in millisenconds) to wait for an answer from the device</param>
       void Command(string command, int timeOut);

        /// <summary>
        /// Execute a query in the instrument with an expected response, using default timeout
        /// </summary>
        /// <param name="query">The query command string </param>
        /// <returns>The string result of the executed query</returns>
        string Query(string query);

        /// <summary>
        /// Execute a query in the instrument with an expected response
        /// </summary>
        /// <param name="query">The query command string</param> 
        /// <param name="timeOut">The maximum time (in millisecond) to wait for an answer from the device</param>
        /// <returns>The string result of the executed query</returns>
        string Query(string query, int timeOut);

        /// <summary>
        /// Execute a query in the instrument with an expected response, using default timeout
        /// </summary>
        /// <param name="query">The query command array</param> 
        /// <returns>The string result of the executed query</returns>
        string Query(byte[] query);

        /// <summary>
        /// Execute a query in the instrument with an expected response,  using a provided timeout
        /// </summary>
        /// <param name="query">The query command array</param>
        /// <returns>The string result of the executed query</returns> 
        /// <param name="timeOut">The maximum time (in millisecond) to wait for an answer from the device</param>
        string Query(byte[] query, int timeOut);

        /// <summary>
        /// Notifies the instrument that communication cannot normally proceed
        /// </summary>
        event EventHandler Disconnected;
    }
}
