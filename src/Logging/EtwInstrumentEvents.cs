using System;

namespace Keysight.HiSlip.Client.Logging
{
   /// <summary>
   /// Event IDs for the instrument EventSource, in the same numbering scheme as the driver events.
   /// </summary>
   internal static class EtwInstrumentEvents
   {
      /// <summary>
      /// Dumps the specified data.
      /// </summary>
       public const int Dump = 0x01;
       /// <summary>
       /// Dumps the connected.
       /// </summary>
       public const int Connected = 0x02;
       /// <summary>
       /// Dumps the disconnected.
       /// </summary>
       public const int Disconnected = 0x03;
       /// <summary>
       /// Dumps the execute start.
       /// </summary>
       public const int ExecuteStart = 0x04;
       /// <summary>
       /// Dumps the execute end.
       /// </summary>
       public const int ExecuteEnd = 0x05;
       /// <summary>
       /// Dumps the query start.
       /// </summary>
       public const int QueryStart = 0x06;
       /// <summary>
       /// Dumps the query end.
       /// </summary>
       public const int QueryEnd = 0x07;
       /// <summary>
       /// Dumps the exception.
       /// </summary>
       public const int Exception = 0x08;
   }
}
