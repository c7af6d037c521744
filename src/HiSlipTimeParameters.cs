/*
 * Groups the timeouts a HiSlipDriverSlim hands its connection: the connect and keep-alive values
 * when connecting, and SocketRxTimeout for status reads and device clears. The constructor sets
 * defaults that callers may overwrite.
 */
using System;

namespace Keysight.HiSlip.Client
{
	public class HiSlipTimeParameters
	{
		public Int32 ConnectTimeout { get; set; }
		public Int32 SocketRxTimeout { get; set; }
		public Int32 SocketKeepAliveInterval { get; set; }
		public Int32 SocketKeepAliveTimeout { get; set; }
		public Int32 DriverResponseTimeout { get; set; }

		public HiSlipTimeParameters()
		{
			this.ConnectTimeout = 40000;
			this.SocketRxTimeout = 3500;
			this.SocketKeepAliveInterval = 10000;
			this.SocketKeepAliveTimeout = 3500;
			this.DriverResponseTimeout = 3500;
		}
	}
}
