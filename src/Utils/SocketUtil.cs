using System;
using System.Net.Sockets;

namespace Keysight.HiSlip.Client.Utils
{
	internal static class SocketUtil
	{
		/// <summary>
		/// Sets keep-alive values 
		/// </summary>
		/// <param name="socket">Socket</param>
		/// <param name="on">On/off</param>
		/// <param name="keepAliveTime">Time</param>
		/// <param name="keepAliveInterval">Interval</param>
		/// <returns>Number of bytes written in the output variable</returns>
		public static int SetKeepAliveValues(this Socket socket, bool on, int keepAliveTime, int keepAliveInterval)
		{
			//Set up struct
			byte[] inValue = new byte[12];
			Array.Copy(BitConverter.GetBytes(on ? 1 : 0), 0, inValue, 0, 4);
			Array.Copy(BitConverter.GetBytes(keepAliveTime), 0, inValue, 4, 4);
			Array.Copy(BitConverter.GetBytes(keepAliveInterval), 0, inValue, 8, 4);
			return socket.IOControl(IOControlCode.KeepAliveValues, inValue, null);
		}
	}
}
