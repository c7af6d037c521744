using System;
using Keysight.HiSlip.Client.Instruments;

namespace Example
{
    /// <summary>
    /// Connects to the instrument at the given host and port, prints its identity, sets the
    /// frequency and reads it back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var instrument = new HiSlipSyncInstrument(args[0], int.Parse(args[1])))
            {
                Console.Write(instrument.Query("*IDN?"));
                instrument.Command(":FREQ 1E9");
                Console.Write(instrument.Query(":FREQ?"));
            }
        }
    }
}
