using System;
using System.Net.Sockets;

namespace Keysight.HiSlip.Client.Utils
{
	internal static class SocketUtil
	{
		/// <summary>
		/// Sets keep-alive values 
		/// </summary>
		/// <param name="Socket">Socket</param>
		/// <param name="On_Off">On/off</param>
		/// <param name="KeepaLiveTime">Time</param>
		/// <param name="KeepaLiveInterval">Interval</param>
		/// <returns>Number of bytes written in the output variable</returns>
		public static int SetKeepAliveValues(this Socket Socket, bool On_Off, int KeepaLiveTime, int KeepaLiveInterval)
		{
			//Set up struct
			byte[] InValue = new byte[12];
			Array.Copy(BitConverter.GetBytes(On_Off ? 1 : 0), 0, InValue, 0, 4);
			Array.Copy(BitConverter.GetBytes(KeepaLiveTime), 0, InValue, 4, 4); //KeepaLiveTime
			Array.Copy(BitConverter.GetBytes(KeepaLiveInterval), 0, InValue, 8, 4); //KeepaLiveInterval
			return Socket.IOControl(IOControlCode.KeepAliveValues, InValue, null);
		}
	}
}
