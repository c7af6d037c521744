using System;
using System.Collections.Concurrent;
using System.Text;
using HiSlipInstrument;
using Keysight.HiSlip.Client;
using Keysight.HiSlip.Client.Exceptions;
using Keysight.HiSlip.Client.Instruments;
using Keysight.HiSlip.Client.Scpi;
using Xunit;

// The tests share port 4880, the only one that CclSyncInstrument can use.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HiSlip.Tests
{
    public class DriverTests
    {
        internal const string Host = "127.0.0.1";
        internal const int Port = 4880;

        [Fact]
        public void ConnectsAndDisconnects()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                // the closed connection's receive callbacks must not break the next one
                for (int i = 0; i < 40; i++)
                {
                    driver.Connect();
                    Assert.True(driver.Connected);
                    Assert.StartsWith("HiSLIP stand-in", driver.WriteAndRead("*IDN?", 2000));
                    driver.Disconnect();
                    Assert.False(driver.Connected);
                }
            }
        }

        [Fact]
        public void WritesAndReadsStringsAndBytes()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.Connect();
                driver.Write("*IDN?", 1000);
                Assert.StartsWith("HiSLIP stand-in", driver.Read(2000));
                driver.Write(Encoding.UTF8.GetBytes(":FREQ 2E9"), 1000);
                // FREQ is stored as the double 2E9 and formatted with the invariant culture as
                // "2000000000", and the stub adds "\n" to every reply.
                Assert.Equal("2000000000\n", driver.WriteAndRead(":FREQ?", 2000));
            }
        }

        [Fact]
        public void SplitsLongWritesAndJoinsLongReplies()
        {
            string text = new string('x', 5000);
            // The server announces 64 bytes, so the 5000-character write must arrive as several
            // Data messages. Session.Handle gathers them in its input buffer until DataEnd. The
            // 5003-byte reply (two quotes, the text and "\n") is cut by whatever size the client
            // announced.
            using (new InstrumentServer(Port, 64))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.Connect();
                driver.Write("DISP:TEXT \"" + text + "\"", 1000);
                Assert.Equal("\"" + text + "\"\n", driver.WriteAndRead("DISP:TEXT?", 2000));
            }
        }

        [Fact]
        public void ReadsTheStatusByte()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.Connect();
                // *ESE 1 enables ESR bit 0 and *OPC sets it. BAD queues -113 and sets the command
                // error bit 0x20. STB is then 0x04 (queue not empty) | 0x20 (0x21 & 0x01 is
                // non-zero). SRE is 0, so bit 6 stays clear.
                driver.WriteAndRead("*ESE 1;*OPC;BAD;*OPC?", 2000);
                // event summary (ESR & ESE) and error queue not empty
                Assert.Equal(0x24, driver.ReadSTB());
            }
        }

        [Fact]
        public void RaisesServiceRequestsAndDisconnection()
        {
            var events = new BlockingCollection<Tuple<HiSlipEventCode, object[]>>();
            using (var server = new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.AsyncMessageEvent += (code, data) => events.Add(Tuple.Create(code, data));
                driver.Connect();
                // CheckServiceRequest runs once, after the whole message. ESR bit 0 & ESE 1 gives
                // STB 0x20, and SRE 32 shares that bit, which is new against the last request of
                // 0. The stub therefore sends STB | 0x40, which is 0x60.
                driver.Write("*SRE 32;*ESE 1;*OPC", 1000);
                Tuple<HiSlipEventCode, object[]> received;
                Assert.True(events.TryTake(out received, 5000));
                Assert.Equal(HiSlipEventCode.EventServiceRequest, received.Item1);
                Assert.Equal(0x60, Convert.ToInt32(received.Item2[0]));

                // Dispose sets a zero linger time and closes every socket, which resets both
                // channels; the driver is expected to report this as a disconnection event.
                server.Dispose();
                Assert.True(events.TryTake(out received, 5000));
                Assert.Equal(HiSlipEventCode.EventDisconnected, received.Item1);
                Assert.False(driver.Connected);
            }
        }

        [Fact]
        public void DeviceClearDropsTheUnreadReply()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.Connect();
                driver.Write("*IDN?", 1000);
                // The stub sent the *IDN? reply as soon as DataEnd arrived, and on
                // DeviceClearComplete it only empties its input. The driver is expected to drop
                // the reply, so the read must time out.
                driver.DeviceClear();
                Assert.Equal(HiSlipDriverError.ReadTimeout, Assert.Throws<HiSlipException>(() => driver.Read(500)).Reason);
                // 1000000 is the *RST frequency 1E6 that the fresh server starts with.
                Assert.Equal("1000000\n", driver.WriteAndRead(":FREQ?", 2000));
            }
        }

        [Fact]
        public void TriggerSetsTheOperationEventRegister()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            {
                driver.Connect();
                driver.Trigger();
                // The Trigger message makes the server OR 0x10 into every session's OPERation
                // event register. EVENt? returns 16 and clears it.
                Assert.Equal("16\n", driver.WriteAndRead(":STAT:OPER:EVEN?", 2000));
            }
        }

        [Fact]
        public void CloneConnectsToTheSameInstrument()
        {
            using (new InstrumentServer(Port))
            using (var driver = new HiSlipDriverSlim(Host))
            using (var copy = (HiSlipDriverSlim)driver.Clone())
            {
                driver.Connect();
                // The clone is expected to hold no connection of its own until Connect. Its
                // Connect then opens a second session on the same server.
                Assert.False(copy.Connected);
                copy.Connect();
                Assert.StartsWith("HiSLIP stand-in", copy.WriteAndRead("*IDN?", 2000));
            }
        }

        [Fact]
        public void ConnectingWhereNothingListensFails()
        {
            // No InstrumentServer is started here, so nothing listens on the port and each connect
            // fails within the 500 ms connect timeout. The bare driver is expected to throw
            // HiSlipException, while the instrument reports SCPIException with reason
            // Disconnected.
            var time = new HiSlipTimeParameters { ConnectTimeout = 500 };
            using (var driver = new HiSlipDriverSlim(Host, Port, "inst0", time))
            using (var instrument = new HiSlipSyncInstrument(new HiSlipDriverSlim(Host, Port, "inst0", time)))
            {
                Assert.Throws<HiSlipException>(() => driver.Connect());
                Assert.Equal(SCPIDriverError.Disconnected, Assert.Throws<SCPIException>(() => instrument.Connect()).Reason);
            }
        }
    }
}
