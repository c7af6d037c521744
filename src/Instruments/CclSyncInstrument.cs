using System;
using System.Text;

namespace Keysight.HiSlip.Client.Instruments
{
    using Exceptions;
    using Scpi;

    /// <summary>
    /// CclSyncInstrument implementation
    /// </summary>
    public class CclSyncInstrument : ISynchronizedInstrument, ICloneable, IDisposable
    {
        private const int defaultTimeout = 5000;
        private static readonly Encoding encoding = Encoding.UTF8;
        private bool disposed;

        private HiSlipDriverSlim connection;

        /// <summary>
        /// Connection associated to the instrument
        /// </summary>
        private HiSlipDriverSlim Connection
        {
            get
            {
                // Every public member reads through this check, so any use after Dispose throws
                // ObjectDisposedException.
                if (disposed)
                {
                    throw new ObjectDisposedException("CclSyncInstrument");
                }

                return connection;
            }
        }

        /// <summary>
        /// Initialize a new instrument, connection until it is get by connect
        /// </summary>
        /// <param name="hostOrAddress">The host (usually an IP address) or an address (TCPIP0::192.168.0.200::inst0::INSTR)</param>
        /// <param name="deviceName">The device name can be null</param>
        public CclSyncInstrument(string hostOrAddress, string deviceName)
        {
            connection = new HiSlipDriverSlim(hostOrAddress, deviceName);
            connection.AsyncMessageEvent += (eventCode, eventData) =>
            {
                if (eventCode == HiSlipEventCode.EventDisconnected)
                {
                    Disconnected?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>
        /// Destructor. Dispose all not used resources and make sure the connection is disconnected
        /// </summary>
        ~CclSyncInstrument()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Returns the instrument address
        /// </summary>
        public string Address
        {
            get
            {
                return Connection.Address;
            }
        }

        /// <summary>
        /// Returns the instrument device
        /// </summary>
        public string Device
        {
            get
            {
                return Connection.Device;
            }
        }

        /// <summary>
        /// Returns if the instrument is connected to the hislip interface
        /// </summary>
        public bool Connected
        {
            get
            {
                return Connection.Connected;
            }
        }

        /// <summary>
        /// Disconnect event. Triggered when the instrument shutdowns abruptly
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Connects and initialize the connection
        /// </summary>
        public void Connect()
        {
            Connection.Connect();
        }

        /// <summary>
        /// Disconnect 
        /// </summary>
        public void Disconnect()
        {
            Connection.Disconnect();
        }

        /// <summary>
        /// Sends a SCPI command
        /// </summary>
        /// <param name="command">SCPI command</param>
        public void ExecuteWithoutCheck(string command)
        {
            // A timeout of 0 is passed and no error check follows, unlike Command.
            Connection.Write(command, 0);
        }

        /// <summary>
        /// Sends a SCPI command.
        /// Reads a response from the instrument to guarantee the instrument executed the command before return
        /// Checks the system error information
        /// </summary>
        /// <param name="command">SCPI command</param>
        public void Command(string command)
        {
            Command(command, defaultTimeout);
        }

        /// <summary>
        /// Sends a SCPI command.
        /// Reads a response from the instrument to guarantee the instrument executed the command before return
        /// Checks the system error information
        /// </summary>
        /// <param name="command">SCPI command</param>
        /// <param name="timeOut">Timeout for the response in milliseconds</param>
        public void Command(string command, int timeOut)
        {
            Connection.Write(command, timeOut);
            // The error queue is read after each write. This waits for the instrument and reports
            // the first queued error as an exception.
            CheckError(timeOut);
        }

        /// <summary>
        /// Query the instrument using SCPI
        /// Checks the system error information
        /// </summary>
        /// <param name="query">SCPI query</param>
        /// <returns>The string response read</returns>
        public string Query(string query)
        {
            return Query(query, defaultTimeout);
        }

        /// <summary>
        /// Query the instrument using SCPI
        /// Checks the system error information
        /// </summary>
        /// <param name="query">SCPI query</param>
        /// <param name="timeOut">Timeout for the response in milliseconds</param>
        /// <returns>The string response read</returns>
        public string Query(string query, int timeOut)
        {
            try
            {
                var response = Connection.WriteAndRead(query, timeOut);
                CheckError(timeOut);
                return response;
            }
            catch (HiSlipException ex)
            {
                // The error queue is checked before the timeout exception is raised. If the queue
                // holds an error, that error's SCPIException is thrown instead.
                CheckError(timeOut);
                throw new SCPIException(SCPIDriverError.QueryError, "Timeout executing query " + query, ex);
            }
        }

        /// <summary>
        /// Query the instrument using SCPI
        /// Checks the system error information
        /// </summary>
        /// <param name="query">SCPI query</param>
        /// <returns>The string response read</returns>
        public string Query(byte[] query)
        {
            return Query(query, defaultTimeout);
        }

        /// <summary>
        /// Query the instrument using SCPI
        /// Checks the system error information
        /// </summary>
        /// <param name="query">SCPI query</param>
        /// <param name="timeout">Timeout for the response in milliseconds</param>
        /// <returns>The string response read</returns>
        public string Query(byte[] query, int timeout)
        {
            // The bytes are decoded as UTF-8 before being sent as a text query.
            return Query(encoding.GetString(query), timeout);
        }

        /// <summary>
        /// Clones the current instrument by reconnecting to the same instrument.
        /// This operation is useful to work with devices from different threads
        /// </summary>
        /// <returns>An instrument instance separated from the current instrument</returns>
        public object Clone()
        {
            // Clone opens a separate driver to the same address and device. The new instance is
            // not connected until Connect is called.
            return new CclSyncInstrument(Address, Device);
        }


        /// <summary>
        /// Dispose all not used resources and make sure the connection is disconnected
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose all not used resources and make sure the connection is disconnected
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The field is read directly, bypassing the Connection getter, which would throw
                // once disposed is set. This path also runs from the finalizer.
                if (connection.Connected)
                {
                    connection.Disconnect();
                }

                connection = null;

                disposed = true;
            }
        }

        /// <summary>
        /// Gets the next error from the instrument
        /// </summary>
        private void CheckError(int timeOut)
        {
            try
            {
                var error = Connection.WriteAndRead("system:error?", timeOut);
                // Any reply that does not contain 0,"No error" is treated as a command failure and
                // raised with the raw reply text.
                if (!error.Contains("0,\"No error\""))
                {
                    throw new SCPIException(SCPIDriverError.CommandError, error);
                }
            }
            catch (HiSlipException ex)
            {
                throw new SCPIException(SCPIDriverError.CommunicationError, "Timeout while query system:error?", ex);
            }
        }
    }
}
