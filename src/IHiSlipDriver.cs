namespace Keysight.HiSlip.Client
{
   using System;

   /// <summary>
   ///  Represents a method that will process the asynchronous operation and exceptions
   /// </summary>
   /// <param name="eventCode"> The async operation code</param>
   /// <param name="eventData"> The async message data </param>
   public delegate void HiSlipEventDelegate(HiSlipEventCode eventCode, params object[] eventData);

   /// <summary>
   /// Defines HiSlip and driver event codes
   /// </summary>
   public enum HiSlipEventCode
   {
      /// <summary>
      /// Unknown event code
      /// </summary>
      EventUnknown = 0,

      /// <summary>
      /// Instrument requests communication interface attention, data/STB as parameter
      /// </summary>
      EventServiceRequest,

      /// <summary>
      ///HiSlip event interrupted has received
      /// </summary>
      EventInterrupted,

      /// <summary>
      /// Indicates communication has lost with driver(Connection disposed, a fatal error occurred, etc)
      /// </summary>
      EventDisconnected,
   }

   /// <summary>
   /// Provides defintion for HiSlip Driver implementation
   /// </summary>
   public interface IHiSlipDriver : ICloneable, IDisposable
   {
        /// <summary>
        /// Raised by the driver with an event code and payload; a service request carries the
        /// status byte as its first data item.
        /// </summary>
        event HiSlipEventDelegate AsyncMessageEvent;

        /// <summary>
        /// Gets the IP address of the instrument
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets the Device (ie model, channel number etc) depending on the instrument
        /// </summary>
        string Device { get; }
        /// <summary>
        /// /Blocks until an  HiSlip asynchronous interrupt, proper response or General Error is received or a timeout occurs
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        bool WaitForAsyncMessageProcessed(int timeout);

        /// <summary>
        /// Gets a value indicating whether the connection is active
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Establishes connection with the device
        /// </summary>
        /// <exception cref="ArgumentNullException">The address is not valid</exception>
        void Connect();

        /// <summary>
        /// Disconnect from external device
        /// </summary>
        void Disconnect();


        /// <summary>
        /// Writes (with implicit lock) synchronously a string value to the device
        /// </summary>
        /// <param name="message">a string value to send</param>
        /// <param name="timeout">Timeout in millisenconds to wait for write message sent</param>
        void Write(string message, int timeout);


        /// <summary>
        /// Writes (with implicit lock)synchronously an array byte to the device
        /// </summary>
        /// <param name="message">an array of bytes to send</param>
        /// <param name="timeout">Timeout in millisenconds to wait for write message sent</param>
        void Write(byte[] message, int timeout);

        /// <summary>
        /// Reads (with implicit lock) synchronously a string value from the device
        /// </summary>
        /// <param name="timeout"> timeout in millisenconds to wait for read message received</param>
        /// <returns>The string message executed</returns>
        /// <exception cref="InvalidOperationException">No action exists/registered before read.</exception>
        /// <exception cref="System.TimeoutException">Timeout triggered before message was succesfully received.</exception>
        /// <exception cref="HiSlipException">Protocol or HiSlip error occurred</exception>
        string Read(int timeout);

        /// <summary>
        /// Reads and sends (with implicit lock) synchronously a string value from/to the device
        /// </summary>
        /// <param name="message"> The string message to send</param>
        /// <param name="timeout">The time (in millisenconds) to wait for read message received</param>
        string WriteAndRead(string message, int timeout);


        /// <summary>
        /// Reads the status byte
        /// </summary>
        /// <returns>The status byte (STB) register</returns>
        /// <exception cref="System.TimeoutException">HiSlip IMessageAsync* or SCPI::*::Read* operation may have timed out. Pending operation will be aborted via AsyncDeviceClear()</exception>
        /// <exception cref="HiSlipException">An unknown error, instrument,protocol error</exception>
        byte ReadSTB();

        /// <summary>
        /// Aborts all pending HiSlip and SCPI operations at the server. Prior non-overlapped used paylodsas can be safely reused. Resets both the client and running instrument into SCPI RST state.
        /// Client is back into a resumable state. 
        /// </summary>
        /// <exception cref="System.TimeoutException"> Lock acquisition for device has timed/out</exception>
        /// <exception cref="HiSlipException">Unknown error, host instrument error, protocol error    </exception>
        void DeviceClear();

        /// <summary>
        /// The *TRG command is sent
        /// </summary>
        /// <exception cref="HiSlipException">An unknown error or there is no operation to cancel</exception>
        void Trigger();
    }
}

namespace Keysight.HiSlip.Client.Exceptions
{
    /// <summary>
    /// Represents a hislip driver error code
    /// </summary>
    public enum HiSlipDriverError
    {
        /// <summary>
        /// There was no error detected.
        /// </summary>
        NoError = 0,
        /// <summary>
        /// An unknown error was reported.
        /// </summary>
        UnknownError=1,
        /// <summary>
        /// Error connecting to client port
        /// </summary>
        Connecting = 2,
        /// <summary>
        /// Communication has been closed/disconnected by client or the other end point
        /// </summary>
        Disconnected = 3,
        /// <summary>
        /// Operation was interrupted, please check details
        /// </summary>
        Interrupted = 4,
        /// <summary>
        /// Internal data sending error; please check details
        /// </summary>
        SendError = 5,
        /// <summary>
        /// Fatal error message has been received from the remote end; do not continue more operations. Close driver 
        /// </summary>
        FatalErrorReceived = 6,
        /// <summary>
        /// Operation or send/receive triggered connection timeout; please retry
        /// </summary>
        ConnectionTimeout = 7,
        /// <summary>
        /// An error occurred at the time of decoding response from remote instrument
        /// </summary>
        Decoding = 8,
        /// <summary>
        /// The server was not found (or was not listening) when a connection from client was attempted. 
        /// </summary>
        ServerNotFound = 9,
        /// <summary>
        /// An error indicates that connecting to the Vxi-11 endpoint was refused by instrument service
        /// </summary>
        ConnectionRefusedByServer = 10,
        /// <summary>
        /// Operation was aborted by using HiSlipDriver Disconnect, SetOperationError
        /// </summary>
        OperationAborted = 11,
        /// <summary>
        /// The send used for validating a valid connection has been not  succesfully sent. Driver is resumable, close or retry your operation 
        /// </summary>
        ReadTimeout = 12,
        /// <summary>
        /// Read error occurred; retry the operation
        /// </summary>
        ReadError =13,

        /// <summary>
        /// Overlapped communication is not supported by the remote end. Retry with a different configuration or update HiSlipDriverSlim nugetd package
        /// </summary>
        OverlappedNotSupported = 14,    

        /// <summary>
        /// Operation has failed due to DNS lank resolution, the hostName may not longer exist
        /// </summary>
        DnsResolutionFailed = 15,
    }
}
