using System.Linq;

namespace Keysight.HiSlip.Client.Logging
{
   /// <summary>
   /// Event IDs for the HiSlip driver EventSource; each ID must stay unique within its source.
   /// </summary>
   internal static class EtwHislipEvents
   {
      /// <summary>
      /// Dumps the specified data.
      /// </summary>
       public const int Dump = 0x01;
       /// <summary>
       /// Dumps the protocol what happens when unknown message is received
       /// </summary>
       public const int ProtocolError = 0x02;
       /// <summary>
       /// Dumps the sent data.
       /// </summary>
       public const int WriteData = 0x03;
       /// <summary>
       /// Dumps the received data.
       /// </summary>
       public const int ReadData = 0x04;
       /// <summary>
       /// Dumps the received STB.
       /// </summary>
       public const int ReadStb = 0x05;
       /// <summary>
       /// Dumps unhanded exceptions.
       /// </summary>
       public const int UnhandedException = 0x06;
       /// <summary>
       /// Internal data received from stream (connection was succesfully established)
       /// </summary>
       public const int Connect = 0x07;
   }
}
