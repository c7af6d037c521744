// Stand-in for a HiSLIP instrument, which is a device: a plain test double that lets the
// library, its tests and the example run without one. It listens on 127.0.0.1 only.
using System;
using System.Threading;

namespace HiSlipInstrument
{
    /// <summary>
    /// Starts the stand-in: arguments are the port (default 4880) and the maximum message size
    /// it announces (default 1048576). It runs until it is ended.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4880;
            ulong maximumMessageSize = args.Length > 1 ? ulong.Parse(args[1]) : 1048576;
            using (new InstrumentServer(port, maximumMessageSize))
            {
                Console.WriteLine("HiSLIP instrument stand-in listening on 127.0.0.1:{0}", port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
