using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace Keysight.HiSlip.Client
{
	/// <summary>
	/// This is an implementation of IHiSlipDriver interface and provides slim access to controlled devices for Visa applications.
	/// </summary>
	public class HiSlipDriverSlim : IHiSlipDriver, ICloneable, IDisposable
	{
		/// <summary>
		/// Encoding used to decode instrument messages to text buffers.
		/// </summary>
		private readonly static Encoding encoding = Encoding.UTF8;
		/// <summary>
		/// HiSlip driver communication IsDisposed flag
		/// </summary>
		private bool disposed;

		/// <summary>
		/// The port id of the target device.
		/// </summary>
		private const int DefaultPort = 4880;
		private readonly HiSlipTimeParameters timeParameters;

		private HiSlipConnection connection;

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="hostName">IP address or IP name of the target device.</param>
		public HiSlipDriverSlim(string hostName)
			: this(hostName, DefaultPort)
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="hostName">IP address or IP name of the target device.</param>
		/// <param name="device">Device specific content. RemoteAddress will be appended to the end of this string when used for a live connection. </param>
		public HiSlipDriverSlim(string hostName, string device)
			: this(hostName, DefaultPort, device)
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="hostName">IP address or IP name of the target device.</param>
		/// <param name="port">The port id of the target device.</param>
		public HiSlipDriverSlim(string hostName, int port)
			: this(hostName, port, "HiSlip instrument")
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="hostName">IP address or IP name of the target device.</param>
		/// <param name="port">The port id of the target device.</param>
		/// <param name="device">Device specific content. RemoteAddress will be appended to the end of this string when used for a live connection. </param>
		public HiSlipDriverSlim(string hostName, int port, string device)
			: this(hostName, port, device, new HiSlipTimeParameters())
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="hostName">IP address or IP name of the target device.</param>
		/// <param name="port">The port id of the target device.</param>
		/// <param name="device">Device specific content. RemoteAddress will be appended to the end of this string when used for a live connection. </param>
		public HiSlipDriverSlim(string hostName, int port, string device, HiSlipTimeParameters timeParam)
			: this(new HiSlipConnection(hostName, port, device), timeParam)
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="connection">HiSlipConnection object</param>
		public HiSlipDriverSlim(HiSlipConnection connection)
			: this(connection, new HiSlipTimeParameters())
		{ }

		/// <summary>
		/// Constructor for HiSlip driver communication session
		/// </summary>
		/// <param name="connection">HiSlipConnection object</param>
		public HiSlipDriverSlim(HiSlipConnection connection, HiSlipTimeParameters timeParam)
		{
			// Both arguments are required; the connection is owned and disposed by this driver.
			if (timeParam == null)
				throw new ArgumentNullException("timeParam");

			if (connection == null)
				throw new ArgumentNullException("connection");

			this.timeParameters = timeParam;
			this.connection = connection;
		}

		public string Address => Connection.Address;
		public string Device => Connection.Device;
		public int Port => Connection.Port;
		/// <summary>
		/// Returns false after disposal instead of throwing, unlike the Connection getter.
		/// </summary>
		public bool Connected => !disposed && connection.Connected;

		public HiSlipConnection Connection
		{
			get
			{
				if (this.disposed)
				{
					throw new ObjectDisposedException("HiSlipDriverSlim");
				}
				return connection;
			}
		}

		public event HiSlipEventDelegate AsyncMessageEvent
		{
			add { Connection.AsyncMessageEvent += value; }
			remove { Connection.AsyncMessageEvent -= value; }
		}

		/// <summary>
		/// Connects to the instrument with specified address, port and device parameters.
		/// </summary>
		public void Connect()
		{
			try
			{
				Connection.Connect(
					timeParameters.SocketKeepAliveInterval,
					timeParameters.SocketKeepAliveTimeout,
					timeParameters.ConnectTimeout);
			}
			catch (SocketException ex)
			{
				// Socket errors become driver exceptions carrying a matching reason code; any
				// unmapped code becomes UnknownError.
				switch (ex.SocketErrorCode)
				{
					case SocketError.ConnectionReset:
					case SocketError.ConnectionRefused:
						throw new Exceptions.HiSlipException(Exceptions.HiSlipDriverError.ConnectionRefusedByServer);
					case SocketError.Shutdown:
						throw new Exceptions.HiSlipException(Exceptions.HiSlipDriverError.Connecting);
					case SocketError.TimedOut:
						throw new Exceptions.HiSlipException(Exceptions.HiSlipDriverError.ConnectionTimeout);
					default:
						Trace.TraceError("HislipDriverSlim::Connect() Unhanded SocketErrorCode {0}", ex.SocketErrorCode);
                        throw new Exceptions.HiSlipException(Exceptions.HiSlipDriverError.UnknownError);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("HislipDriverSlim::Connect() Unhanded exception {0}", ex);
                throw new Exceptions.HiSlipException(Exceptions.HiSlipDriverError.UnknownError);
			}
		}

		/// <summary>
		/// Disconnects from the instrument.
		/// </summary>
		public void Disconnect()
		{
			Connection.Disconnect(/*sendMsg*/ true);
		}

		/// <summary>
		/// Send LXI message to the instrument. This is a blocking call.
		/// </summary>
		/// <param name="message"></param>
		public void Write(System.String message, int timeout)
		{
			// The timeout argument is not passed on.
			Connection.Write(encoding.GetBytes(message));
		}

		/// <summary>
		/// Send LXI message to the instrument. This is a blocking call.
		/// </summary>
		/// <param name="message"></param>
		public void Write(Byte[] message, int timeout)
		{
			Connection.Write(message);
		}

		/// <summary>
		/// Reads from the instrument after a query command
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public System.String Read(int timeout)
		{
			// A null write means the call only reads.
			return encoding.GetString(Connection.WriteAndRead(null, timeout));
		}

		/// <summary>
		/// Combines write and read. Used to communicate with queries.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public System.String WriteAndRead(System.String message, int timeout)
		{
			return encoding.GetString(Connection.WriteAndRead(encoding.GetBytes(message), timeout));
		}

		public byte ReadSTB()
		{
			return Connection.ReadSTB(timeParameters.SocketRxTimeout);
		}

		/// <summary>
		/// Clears the device and drops any reply not yet read
		/// </summary>
		public void DeviceClear()
		{
			Connection.DeviceClear(timeParameters.SocketRxTimeout);
		}

		/// <summary>
		/// Sends a trigger message to the instrument
		/// </summary>
		public void Trigger()
		{
			Connection.Trigger();
		}

		public bool WaitForAsyncMessageProcessed(int timeout)
		{
			return Connection.WaitForEventsQueueEmpty(timeout);
		}

		/// <summary>
		/// Create a copy of the object. Note, that the new copy is not connected.
		/// </summary>
		public System.Object Clone()
		{
			// The copy gets a new connection and shares the same time parameters object.
			return new HiSlipDriverSlim(
				this.Address,
				this.Port,
				this.Device,
				timeParameters);
		}

		/// <summary>
		/// Disposal of the object
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Disposal of the object
		/// </summary>
		/// <param name="disposing">disposing flag</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					connection.Dispose();
					// The connection is cleared, so members that use the field directly fail after
					// disposal.
					connection = null;
				}

				disposed = true;
			}
		}
	}
}
