namespace Keysight.HiSlip.Client.Instruments
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using Keysight.HiSlip.Client.Exceptions;
    using Keysight.HiSlip.Client.Logging;
    using Keysight.HiSlip.Client.Scpi;

    /// <summary>
    /// Represents a HiSlip synchronized driver session
    /// </summary>
    public class HiSlipSyncInstrument : ISynchronizedInstrument
    {
        /// <summary>
        /// Event Status Enablement bit mask to be written on if user operations have an OPC query  
        /// For further info see IEEE 488.12020
        /// </summary>
        public const byte ESE_EVENT_MASK = 0b00110101;

        /// <summary>
        ///Service Request Enablement bit mask to be written on if user operations have an OPC query  
        /// For further info see IEEE 488.12020
        ///   </summary>
        public const byte SRE_EVENT_MASK = 0b10101000;

        /// <summary>
        /// Specify the default timeout when watting for command completition
        /// </summary>
        public const int DefaultTimeout = 4000;

        /// <summary>
        /// Used both to turn byte commands into text for the query check and the logs, and to
        /// encode the appended "; *OPC" suffix.
        /// </summary>
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Serializes Connect, Command, Query, Dispose and the inactivity timer so that only one
        /// operation is in flight per session.
        /// </summary>
        private object clientThreadLock = new Object();

        /// <summary>
        /// Counts execute operations completed by a service request since the error queue was last
        /// read; reset to zero each time it reaches opcMsgCleanRate.
        /// </summary>
        private int consecutiveOperations;

        private int opcMsgCleanRate;


        /// <summary>
        /// Null when the inactivity timeout is zero or negative, so every use goes through the
        /// null-conditional operator.
        /// </summary>
        private readonly System.Timers.Timer connectionTimer;

        /// <summary>
        /// The operation currently waiting for a service request; it is set just before the write
        /// and cleared in every finally block, so events arriving between operations are only
        /// logged.
        /// </summary>
        private SCPIOperation clientOperation;
        private bool disposed;

        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipSyncInstrument"/> class. 
        /// </summary>
        /// <param name="hostName">The host name where the instrument is connected to</param>
        public HiSlipSyncInstrument(string hostName) : this(new HiSlipDriverSlim(hostName))
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipSyncInstrument"/> class.
        /// </summary>
        /// <param name="hostName">The host name where the instrument is connected to</param>
        /// <param name="port">The instrument port</param>
        public HiSlipSyncInstrument(string hostName, int port) : this(new HiSlipDriverSlim(hostName, port))
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="HiSlipSyncInstrument" /> class.
        /// </summary>
        /// <param name="hostName">The host name where the instrument is connected to</param>
        /// <param name="port">The instrument port</param>
        /// <param name="device">The instrument device (ie model, channel number etc) depending on instrument.</param>
        public HiSlipSyncInstrument(string hostName, int port, string device) : this(new HiSlipDriverSlim(hostName, port, device))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HiSlipSyncInstrument"/> class.
        /// </summary>
        /// <param name="connection">The implementation of IHiSlipDriver, which must handle the communication with the instrument.</param>
        public HiSlipSyncInstrument(IHiSlipDriver connection) : this(connection, 8)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HiSlipSyncInstrument"/> class.
        /// </summary>
        /// <param name="connection">The implementation of IHiSlipDriver, which must handle the communication with the instrument.</param>
        /// <param name="cleanOpcMessageRate">The rate of messages (*OPC) before execution of the shared lock operation in case of abort.</param>
        public HiSlipSyncInstrument(IHiSlipDriver connection, int cleanOpcMessageRate) : this(connection, cleanOpcMessageRate, 350)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HiSlipSyncInstrument"/> class.
        /// </summary>
        /// <param name="connection">The implementation of IHiSlipDriver, which must handle the communication with the instrument</param>
        /// <param name="cleanOpcMessageRate">The rate of messages (*OPC) before execution of the shared lock operation in case of abort.</param>
        /// <param name="inactivityTimeout">Timespan of operation inactivity to trigger connection closure for resource release</param>
        public HiSlipSyncInstrument(IHiSlipDriver connection, int cleanOpcMessageRate, int inactivityTimeout)
        {
            // The handler is attached before any connection exists, so service requests raised
            // during Connect already reach OnCommandResponse.
            this.Connection = connection ?? throw new ArgumentNullException("connection");

            this.Connection.AsyncMessageEvent += this.OnCommandResponse;

            this.opcMsgCleanRate = cleanOpcMessageRate;
            // A timeout of zero or less turns off idle disconnection completely.
            if (inactivityTimeout > 0)
            {
                // One-shot timer: each operation stops it on entry and restarts it in finally, so
                // it only fires after inactivityTimeout milliseconds with no operation running.
                this.connectionTimer = new System.Timers.Timer()
                {
                    Interval = inactivityTimeout,
                    AutoReset = false,
                    Enabled = false,
                };

                this.connectionTimer.Elapsed += this.ConnectionTimer_Elapsed;
            }
            else
            {
                this.connectionTimer = null;
            }
        }

        /// <summary>
        /// Gets the address of the instrument
        /// </summary>
        public string Address => this.Connection.Address;

        /// <summary>
        /// Gets the device of the instrument
        /// </summary>
        public string Device => this.Connection.Device;

        /// <summary>
        /// Gets a value indicating whether the connection to the instrument is established and open.
        /// </summary>
        public bool Connected => this.Connection.Connected;
        
        /// <summary>
        /// Gets the instance of the HiSlipDriver layer which does the actual communication with the instrument.
        /// </summary>
        protected IHiSlipDriver Connection { get; }

        /// <summary>
        /// Establishes connection with external Instrument
        /// </summary>
        public void Connect()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(HiSlipSyncInstrument));
            }

            try
            {
                lock (this.clientThreadLock)
                {
                    // Reconnecting and reprogramming the status registers happen only when the
                    // driver reports no connection, so repeated calls on a live session send
                    // nothing.
                    if (!this.Connection.Connected)
                    {
                        this.Connection.Connect();
                        // The enable registers have to be written before any command, otherwise
                        // the *OPC completion would never raise a service request.
                        this.OnConnect();

                        // in case of an uncleaned operation always connect to a new operation
                        this.clientOperation = null;
                    }
                }
            }
            catch (HiSlipException ex)
            {
                // The driver is always dropped on failure so the next Connect starts from a
                // disconnected state.
                this.Connection.Disconnect();
                // Timeouts and aborts are expected during teardown, so they are rethrown without a
                // trace entry.
                if (ex.Reason != HiSlipDriverError.ConnectionTimeout && ex.Reason != HiSlipDriverError.OperationAborted)
                {
                    Trace.TraceError($"HiSlipSyncInstrument::Connect() Error HiSlipException reason :{ex.Reason}");
                }

                throw new SCPIException(SCPIDriverError.Disconnected, ex);
            }
        }

        /// <summary>
        /// Disconnect from external instrument
        /// </summary>
        public void Disconnect()
        {
            try
            {
                InstrumentEventSource.Log.Dump(this.Address, this.Device, "Requested disconnect");
                // Stopping the timer first keeps it from firing a second Disconnect while this one
                // runs.
                this.connectionTimer?.Stop();
                // Fails the waiting operation so that its WaitOperationComplete returns at once
                // instead of running until its own timeout.
                this.clientOperation?.SetOperationError(new SCPIException(SCPIDriverError.Disconnected));
                 
                var connection = this.Connection;
                if (connection != null)
                {
                    // Locks on the driver instance, the same lock HandleOperationsSTB takes, so
                    // the status byte is never read while the connection is being closed.
                    lock (connection)
                    {
                        InstrumentEventSource.Log.Dump(this.Address, this.Device, "Disconnect HiSlip driver");
                        connection.Disconnect();
                        this.Disconnected?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                InstrumentEventSource.Log.Disconnected(this.Address, this.Device);
            }
        }

        /// <summary>
        /// Executes a command with no response required; this include the wait for Opc method the correctly return of settings on the instrument
        /// </summary>
        /// <param name="command">The command to be executed</param>
        public void Command(string command)
        {
            this.Command(command, DefaultTimeout);
        }

        /// <summary>
        /// Executes a command with no response required; this include the wait for Opc method the correctly return of settings on the instrument
        /// </summary>
        /// <param name="command">The command to be executed</param>
        /// <param name="timeout">The time (in millisecond) to be elapsed before considering the command fails</param>
        public void Command(string command, int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(HiSlipSyncInstrument));
            }

            // Any '?' in the text, including one inside a quoted argument, sends the call to Query
            // instead, because the appended *OPC only signals completion and returns no reply.
            if (command.Contains("?"))
            {
                throw new SCPIException(SCPIDriverError.CommandError, "Queries are not supported in execute command");
            }

            lock (this.clientThreadLock)
            {
                this.connectionTimer?.Stop();
                try
                {
                    // The operation is created before Connect but is only published to
                    // clientOperation after the pending async messages are drained, so a late
                    // service request from an earlier operation cannot complete this one.
                    var operation = new SCPIExecuteOperation(timeout);
                    this.Connect();
                    // Waits for earlier asynchronous messages to finish; if they do not within the
                    // same timeout, the session is treated as broken.
                    if (!this.Connection.WaitForAsyncMessageProcessed(timeout))
                    {
                        throw new TimeoutException();
                    }

                    this.clientOperation = operation;

                    InstrumentEventSource.Log.ExecuteOperationStart(this.Address, this.Device, command);
                    // For example, ":FREQ 1E9" is sent as ":FREQ 1E9; *OPC"; the OPC bit then
                    // raises the service request that completes the operation.
                    this.Connection.Write(command + "; *OPC", timeout);
                    operation.WaitOperationComplete();
                }
                catch (HiSlipException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    // Transport-level failures drop the connection, so the next call reconnects
                    // and reconfigures the registers; any other reason is rethrown unchanged and
                    // the session stays connected.
                    switch (ex.Reason)
                    {
                        case HiSlipDriverError.UnknownError:
                        case HiSlipDriverError.Interrupted:
                        case HiSlipDriverError.SendError:
                        case HiSlipDriverError.FatalErrorReceived:
                        case HiSlipDriverError.ConnectionTimeout:
                        case HiSlipDriverError.ReadTimeout:
                        case HiSlipDriverError.ReadError:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.CommunicationError, ex);

                        case HiSlipDriverError.Disconnected:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.Disconnected, ex);
                        default:
                            throw;
                    }
                }
                catch (TimeoutException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    // A timeout leaves the instrument state unknown, so the session is torn down
                    // rather than reused.
                    this.Disconnect();
                    throw;
                }
                finally
                {
                    // Cleared again after the catch blocks so that a success path, or a rethrow
                    // from the default branch, never leaves a stale operation behind.
                    this.clientOperation = null;
                    // The idle countdown restarts only once the operation has ended, whether it
                    // succeeded or failed.
                    this.connectionTimer?.Start();
                    InstrumentEventSource.Log.ExecuteOperationEnd(this.Address, this.Device, command);
                }
            }
        }

        /// <summary>
        /// Executes a command with no response required; this include the wait for Opc method the correctly return of settings on the instrument
        /// </summary>
        /// <param name="command">The command to be executed</param>
        /// <param name="timeout">The time (in millisecond) to be elapsed before considering the command fails</param>
        public void Command(byte[] command, int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(HiSlipSyncInstrument));
            }

            // The bytes are decoded as UTF-8 for the check, so binary payloads containing the byte
            // for '?' are rejected as well.
            if (encoding.GetString(command).Contains("?"))
            {
                throw new SCPIException(SCPIDriverError.CommandError, "Queries are not supported in execute command");
            }

            lock (this.clientThreadLock)
            {
                this.connectionTimer?.Stop();
                try
                {
                    var operation = new SCPIExecuteOperation(timeout);
                    this.Connect();
                    if (!this.Connection.WaitForAsyncMessageProcessed(timeout))
                    {
                        throw new TimeoutException();
                    }

                    this.clientOperation = operation;

                    InstrumentEventSource.Log.ExecuteOperationStart(this.Address, this.Device, encoding.GetString(command));
                    // Same as the string overload, except the suffix is encoded and appended byte
                    // by byte. For example, a 10-byte command gives a 16-byte buffer.
                    byte[] opcCommand = encoding.GetBytes("; *OPC");
                    byte[] query = new byte[command.Length + opcCommand.Length];

                    // Concatenate command and *OPC
                    Array.Copy(command, query, command.Length);
                    Array.Copy(opcCommand, 0, query, command.Length, opcCommand.Length);
                    this.Connection.Write(query, timeout);
                    operation.WaitOperationComplete();
                }
                catch (HiSlipException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    switch (ex.Reason)
                    {
                        case HiSlipDriverError.UnknownError:
                        case HiSlipDriverError.Interrupted:
                        case HiSlipDriverError.SendError:
                        case HiSlipDriverError.FatalErrorReceived:
                        case HiSlipDriverError.ConnectionTimeout:
                        case HiSlipDriverError.ReadTimeout:
                        case HiSlipDriverError.ReadError:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.CommunicationError, ex);
                        case HiSlipDriverError.Disconnected:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.Disconnected, ex);
                        default:
                            throw;
                    }
                }
                catch (TimeoutException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    this.Disconnect();
                    throw;
                }
                finally
                {
                    this.clientOperation = null;
                    this.connectionTimer?.Start();
                    InstrumentEventSource.Log.ExecuteOperationEnd(this.Address, this.Device, encoding.GetString(command));
                }
            }
        }

        /// <summary>
        /// Executes a query in the remote instrument
        /// </summary>
        /// <param name = "command">The command to be executed</param>
        /// <returns>The query result</returns>
        public string Query(string command)
        {
            return this.Query(command, DefaultTimeout);
        }

        /// <summary>
        /// Executes a query in the remote instrument
        /// </summary>
        /// <param name="command">The command to be executed</param>
        /// <param name="timeout">The time (in millisecond) to be elapsed before considering the command fails</param>
        /// <returns>The query result</returns>
        public string Query(string command, int timeout)
        {
            string result = string.Empty;
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(HiSlipSyncInstrument));
            }

            lock (this.clientThreadLock)
            {
                this.connectionTimer?.Stop();
                try
                {
                    var operation = new SCPIQueryOperation(timeout);
                    this.Connect();
                    if (!this.Connection.WaitForAsyncMessageProcessed(timeout))
                    {
                        throw new TimeoutException();
                    }

                    this.clientOperation = operation;
                    InstrumentEventSource.Log.QueryStart(this.Address, this.Device, command);
                    // Queries are sent without *OPC; completion comes from the service request with
                    // the message-available bit that the connection raises when the reply arrives.
                    this.Connection.Write(command, timeout);
                    result = operation.WaitOperationComplete();
                    return result;
                }
                catch (HiSlipException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    switch (ex.Reason)
                    {
                        case HiSlipDriverError.UnknownError:
                        case HiSlipDriverError.Interrupted:
                        case HiSlipDriverError.SendError:
                        case HiSlipDriverError.FatalErrorReceived:
                        case HiSlipDriverError.ConnectionTimeout:
                        case HiSlipDriverError.ReadTimeout:
                        case HiSlipDriverError.ReadError:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.CommunicationError, ex);
                        case HiSlipDriverError.Disconnected:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.Disconnected, ex);
                        default:
                            throw;
                    }
                }
                catch (TimeoutException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    this.Disconnect();
                    throw;
                }
                finally
                {
                    this.clientOperation = null;
                    this.connectionTimer?.Start();
                    InstrumentEventSource.Log.QueryEnd(this.Address, this.Device, command, result);
                }
            }
        }

        /// <summary>
        /// Executes a query in the remote instrument
        /// </summary>
        /// <param name = "command">The command to be executed</param>
        /// <returns>The query result</returns>
        public string Query(byte[] command)
        {
            return this.Query(command, DefaultTimeout);
        }

        /// <summary>
        /// Executes a query in the remote instrument
        /// </summary>
        /// <param name="command">The command to be executed</param>
        /// <param name="timeout">The time (in millisecond) to be elapsed before considering the command fails</param>
        /// <returns>The query result</returns>
        public string Query(byte[] command, int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(HiSlipSyncInstrument));
            }

            string result = string.Empty;
            lock (this.clientThreadLock)
            {
                this.connectionTimer?.Stop();
                try
                {
                    var operation = new SCPIQueryOperation(timeout);
                    this.Connect();

                    if (!this.Connection.WaitForAsyncMessageProcessed(timeout))
                    {
                        throw new TimeoutException();
                    }

                    this.clientOperation = operation;
                    InstrumentEventSource.Log.QueryStart(this.Address, this.Device, encoding.GetString(command));
                    this.Connection.Write(command, timeout);
                    result = operation.WaitOperationComplete();
                    return result;
                }
                catch (HiSlipException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    switch (ex.Reason)
                    {
                        case HiSlipDriverError.UnknownError:
                        case HiSlipDriverError.Interrupted:
                        case HiSlipDriverError.SendError:
                        case HiSlipDriverError.FatalErrorReceived:
                        case HiSlipDriverError.ConnectionTimeout:
                        case HiSlipDriverError.ReadTimeout:
                        case HiSlipDriverError.ReadError:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.CommunicationError, ex);
                        case HiSlipDriverError.Disconnected:
                            this.Disconnect();
                            throw new SCPIException(SCPIDriverError.Disconnected, ex);
                        default:
                            throw;
                    }
                }
                catch (TimeoutException ex)
                {
                    InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                    this.clientOperation = null;
                    this.Disconnect();
                    throw;
                }
                finally
                {
                    this.clientOperation = null;
                    this.connectionTimer?.Start();
                    InstrumentEventSource.Log.QueryEnd(this.Address, this.Device, encoding.GetString(command), result);
                }
            }
        }

        /// <summary>
        /// Notifies the instrument that communication cannot normally proceed
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Return a new instance(and its underline connection) of the current client
        /// </summary>
        public object Clone()
        {
            // The clone gets its own driver connection; its timer interval is 0 when this instance
            // has no timer, which turns idle disconnection off in the clone too.
            return new HiSlipSyncInstrument(
                this.Connection.Clone() as IHiSlipDriver,
                this.opcMsgCleanRate,
                (int)(this.connectionTimer?.Interval ?? 0));
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Runs only once; later calls do nothing. Detaching the handler before disposing the
        /// driver stops any late event from reaching a disposed session.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // make sure connection timer does not trigger again
                    lock (this.clientThreadLock)
                    {
                        this.connectionTimer?.Stop();

                        this.Connection.AsyncMessageEvent -= this.OnCommandResponse;
                        this.Connection.Dispose();

                        // Exchange takes the waiting operation only once, so it is failed with
                        // ObjectDisposedException exactly one time.
                        var clientOp = Interlocked.Exchange(ref this.clientOperation, null);
                        if (clientOp != null)
                        { 
                            clientOp.SetOperationError(new ObjectDisposedException(nameof(HiSlipSyncInstrument)));
                        }   
                    }
                }

                // Set even when disposing is false, so that the public methods throw
                // ObjectDisposedException from then on.
                this.disposed = true;
            }
        }

        protected virtual void OnConnect()
        {
            this.ConfigureOperationResponseEvents();
        }

        protected virtual void ConfigureOperationResponseEvents()
        {
            // SRE and ESE select which status bits raise a service request; the OPER and QUES
            // enables are written as 0 so those registers raise none.
            var setRegistersQuery = $"*SRE {SRE_EVENT_MASK}; *ESE {ESE_EVENT_MASK}; :STAT:OPER:ENAB 0; :STAT:QUES:ENAB 0";
            this.Connection.Write(setRegistersQuery, DefaultTimeout);
        }


        private void OnCommandResponse(HiSlipEventCode eventCode, params object[] eventData)
        {
            try
            {
                // in case that client object was disposed concurrently
                var clientOp = this.clientOperation;
                
                InstrumentEventSource.Log.Dump(this.Address, this.Device, $"Received event {eventCode}. Client Present {clientOp != null}");
                
                // Events that arrive with no operation waiting are logged and dropped, including
                // disconnect events.
                if (clientOp != null)
                {
                    switch (eventCode)
                    {
                        case HiSlipEventCode.EventServiceRequest:
                            InstrumentEventSource.Log.Dump(this.Address, this.Device, $"Service Request Value:{eventData[0]}");
                            this.HandleOperationsSTB(Convert.ToByte(eventData[0]));
                            break;
                        case HiSlipEventCode.EventDisconnected:
                        case HiSlipEventCode.EventInterrupted:
                            this.Disconnect();
                            break;
                        default:
                            // Any other event code is logged and then thrown back to the driver's
                            // event source.
                            throw new SCPIException(SCPIDriverError.Unknown, "Received unknown event code from HiSlipDriver");
                    }
                }
            }
            catch (Exception ex)
            {
                InstrumentEventSource.Log.Exception(this.Address, this.Device, ex.Message);
                throw;
            }
        }

        private void HandleOperationsSTB(byte stb)
        {
            // in case of concurrent disposal
            var clientOp = this.clientOperation;
            var connection = this.Connection;
            if (clientOp != null && connection != null)
            {
                lock (connection)
                {
                    // Checked under the driver lock because Disconnect may have closed the
                    // connection after the event was raised.
                    if (!connection.Connected)
                    {
                        InstrumentEventSource.Log.Dump(
                            this.Address,
                            this.Device,
                            $"handleOperationSTB() : Ignored stb {stb} cause hislip is disconnected");

                        return;
                    }

                    // The status byte from the event is ORed with a fresh ReadSTB, so a bit set in
                    // either one is counted.
                    uint readValue = stb | (uint)connection.ReadSTB();
                    var registerReader = new SCPIRegisterReader(this.Connection, readValue);
                    if (clientOp is SCPIExecuteOperation)
                    {
                        // Every opcMsgCleanRate execute completions the error queue is drained.
                        // With the default of 8, the eighth, sixteenth and later completions each
                        // read it.
                        this.consecutiveOperations++;
                        if (this.consecutiveOperations >= this.opcMsgCleanRate)
                        {
                            registerReader.GetErrorQueue();
                            this.consecutiveOperations = 0;
                        }
                    }

                    clientOp.GenerateOperationResult(registerReader);
                }
            }
        }

        private void ConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // TryEnter skips the idle disconnect when an operation holds the lock; that operation
            // restarts the timer when it finishes.
            if (!this.disposed && Monitor.TryEnter(this.clientThreadLock))
            {
                try
                {
                    this.Disconnect();
                }
                finally
                {
                    Monitor.Exit(this.clientThreadLock);
                }
            }
        }
    }
}
