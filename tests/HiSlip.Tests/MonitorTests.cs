/*
 * xUnit tests run an in-process InstrumentServer on DriverTests.Port and reach it through
 * HiSlipDriverSlim connections, a HiSlipInstrumentMonitor and a CclSyncInstrument. CreateModel
 * builds a three-register model in which STB is the parent of OPER and ESR through the StbToOper
 * and StbToEsr masks, and the monitor fills it in. The tests check that register changes and a
 * dropped server are reported, that the model types reject bad arguments, and that
 * SCPIRegisterReader reads the operation register.
 */
using System;
using System.Threading;
using HiSlipInstrument;
using Keysight.HiSlip.Client;
using Keysight.HiSlip.Client.Instruments;
using Keysight.HiSlip.Client.Scpi;
using Xunit;

namespace HiSlip.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// A new model is built on each call, so register values written by one test never reach
        /// another.
        /// </summary>
        private static InstrumentRegisterModel CreateModel()
        {
            return new InstrumentRegisterModel(
                new[]
                {
                    InstrumentRegister.CreateRegister(InstrumentRegister.STB, InstrumentRegisterRelation.StbToOper),
                    InstrumentRegister.CreateRegister(InstrumentRegister.OPER, 16),
                    InstrumentRegister.CreateRegister(InstrumentRegister.ESR, 0),
                },
                new[]
                {
                    new InstrumentRegisterRelation(InstrumentRegister.STB, InstrumentRegister.OPER, InstrumentRegisterRelation.StbToOper),
                    new InstrumentRegisterRelation(InstrumentRegister.STB, InstrumentRegister.ESR, InstrumentRegisterRelation.StbToEsr),
                });
        }

        [Fact]
        public void MonitorReportsRegisterChanges()
        {
            // The handler only signals; the assertions then read the values straight from the
            // model the monitor updated.
            var changed = new ManualResetEventSlim();
            var model = CreateModel();
            using (new InstrumentServer(DriverTests.Port))
            using (var trigger = new HiSlipDriverSlim(DriverTests.Host))
            using (var driver = new HiSlipDriverSlim(DriverTests.Host))
            using (var monitor = new HiSlipInstrumentMonitor(driver, model))
            {
                monitor.OnRegisterChange += (sender, registers) => changed.Set();
                monitor.StartMonitoring();
                Assert.True(monitor.IsMonitoring);
                // ESR gets a bit that its parent bit in the status byte does not show
                driver.WriteAndRead("*OPC;*OPC?", 2000);
                // The trigger goes over a second connection, so the monitor's own driver is used
                // only for the command at the next line.
                trigger.Connect();
                trigger.Trigger();

                // Waits up to 5000 ms for the first change event, so a missing event fails the
                // test instead of hanging it.
                Assert.True(changed.Wait(5000));
                Assert.NotEqual(0u, model.FindRegister(InstrumentRegister.STB).Value & InstrumentRegisterRelation.StbToOper);
                Assert.Equal(16u, model.FindRegister(InstrumentRegister.OPER).Value);
                // ESR stays 0 although *OPC set one of its bits, because that bit did not reach
                // ESR's parent bit in STB.
                Assert.Equal(0u, model.FindRegister(InstrumentRegister.ESR).Value);
                monitor.StopMonitoring();
                Assert.False(monitor.IsMonitoring);
                // Stopping the monitor also leaves its driver disconnected.
                Assert.False(driver.Connected);
            }
        }

        [Fact]
        public void MonitorAndCclInstrumentReportTheInstrumentDropping()
        {
            var monitorDisconnected = new ManualResetEventSlim();
            var instrumentDisconnected = new ManualResetEventSlim();
            using (var server = new InstrumentServer(DriverTests.Port))
            using (var monitor = new HiSlipInstrumentMonitor(new HiSlipDriverSlim(DriverTests.Host), CreateModel()))
            using (var instrument = new CclSyncInstrument(DriverTests.Host, "inst0"))
            {
                monitor.Disconnected += (sender, e) => monitorDisconnected.Set();
                instrument.Disconnected += (sender, e) => instrumentDisconnected.Set();
                monitor.StartMonitoring();
                instrument.Connect();

                // Disposing the server inside the using block drops both open connections while
                // the monitor and instrument are still live.
                server.Dispose();
                Assert.True(monitorDisconnected.Wait(5000));
                Assert.True(instrumentDisconnected.Wait(5000));
                // Losing the connection stops the monitor without a StopMonitoring call.
                Assert.False(monitor.IsMonitoring);
            }
        }

        [Fact]
        public void RegisterModelRules()
        {
            var oper = InstrumentRegister.CreateRegister(InstrumentRegister.OPER, 16);
            // A model is rejected when it has OPER but no STB parent and no relation to it.
            Assert.Throws<ArgumentException>(() => new InstrumentRegisterModel(new[] { oper }, new InstrumentRegisterRelation[0]));
            // A register may not be related to itself, and a relation needs a nonzero mask.
            Assert.Throws<ArgumentException>(() => new InstrumentRegisterRelation(InstrumentRegister.OPER, InstrumentRegister.OPER, 1));
            Assert.Throws<ArgumentException>(() => new InstrumentRegisterRelation(InstrumentRegister.STB, InstrumentRegister.OPER, 0));
            // Names that are not known register constants are rejected.
            Assert.Throws<ArgumentException>(() => InstrumentRegister.CreateRegister("FOO", 0));
        }

        [Fact]
        public void RegisterReaderReadsTheOperationRegisterFromTheCombinedReply()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var driver = new HiSlipDriverSlim(DriverTests.Host))
            {
                driver.Connect();
                // the condition register shows a bus trigger being waited for
                driver.Write(":TRIG:SOUR BUS", 1000);
                driver.Trigger();
                // With the bus trigger pending, OPER is expected to read 32.
                Assert.Equal(32u, new SCPIRegisterReader(driver, 0).GetRegister(SCPIRegisterId.OPER));
                // the event register was read, and so cleared
                Assert.Equal("0\n", driver.WriteAndRead(":STAT:OPER:EVEN?", 2000));
            }
        }
    }
}
