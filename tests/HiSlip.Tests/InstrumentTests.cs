/*
 * Runs HiSlipSyncInstrument and CclSyncInstrument against a fresh InstrumentServer on the host and
 * port from DriverTests, which are shared, so these tests also run one at a time. The tests check
 * that commands and queries reach the stub as strings or bytes. They check how the stub's errors
 * (-113 with the command error bit, -222 with the execution error bit) and missing replies surface
 * as SCPIException reasons, codes and timeouts for each instrument class. They also check that the
 * format and parse extensions map enums and numbers culture-independently.
 */
using System;
using System.Globalization;
using System.Text;
using HiSlipInstrument;
using Keysight.HiSlip.Client.Instruments;
using Keysight.HiSlip.Client.Scpi;
using Xunit;

namespace HiSlip.Tests
{
    public class InstrumentTests
    {
        /// <summary>
        /// The stub stores the short form of the trigger source and returns it from TRIG:SOUR?, so
        /// these values are what the reply must parse back to.
        /// </summary>
        public enum TriggerSource
        {
            [ScpiEnum("IMM")] Immediate,
            [ScpiEnum("BUS")] Bus,
            [ScpiEnum("EXT")] External,
        }

        [Fact]
        public void SyncInstrumentRunsCommandsAndQueries()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new HiSlipSyncInstrument(DriverTests.Host, DriverTests.Port))
            {
                instrument.Command(":FREQ 2E9");
                Assert.Equal("2000000000\n", instrument.Query(":FREQ?"));
                instrument.Command(Encoding.UTF8.GetBytes(":FREQ 3E9"), 4000);
                Assert.Equal("3000000000\n", instrument.Query(Encoding.UTF8.GetBytes(":FREQ?")));
            }
        }

        [Fact]
        public void SyncInstrumentReportsInstrumentErrors()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new HiSlipSyncInstrument(DriverTests.Host, DriverTests.Port))
            {
                // 7E9 is above the stub's 6E9 limit, so Number throws. Execute then queues -222
                // and sets the execution error bit 0x10; the test expects both the reason and the
                // code to come through.
                var error = Assert.Throws<SCPIException>(() => instrument.Command(":FREQ 7E9"));
                Assert.Equal(SCPIDriverError.ExecutionError, error.Reason);
                Assert.Equal(-222, error.ErrorCode);
                Assert.Contains("Data out of range", error.Message);
            }
        }

        [Fact]
        public void SyncInstrumentTellsErrorsFromTheEventStatusRegister()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new HiSlipSyncInstrument(DriverTests.Host, DriverTests.Port))
            {
                // An undefined header makes the stub queue -113 and set the command error bit,
                // whether the unit is a command or a query.
                Assert.Equal(SCPIDriverError.CommandError, Assert.Throws<SCPIException>(() => instrument.Command(":BAD 1")).Reason);
                Assert.Equal(SCPIDriverError.CommandError, Assert.Throws<SCPIException>(() => instrument.Query(":BAD?")).Reason);
                Assert.Equal(SCPIDriverError.ExecutionError, Assert.Throws<SCPIException>(() => instrument.Query(":FREQ 7E9")).Reason);
                // The stub runs *IDN? without queuing an error and sends a reply, so this
                // CommandError is expected to come from the instrument class, which receives a
                // reply to something sent as a command.
                Assert.Equal(SCPIDriverError.CommandError, Assert.Throws<SCPIException>(() => instrument.Command("*IDN?")).Reason);
                // an event summary from *OPC alone is no reply
                Assert.Throws<TimeoutException>(() => instrument.Query("*OPC", 300));
            }
        }

        [Fact]
        public void SyncInstrumentReconnectsAfterATimeout()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new HiSlipSyncInstrument(DriverTests.Host, DriverTests.Port))
            {
                // a query that gets no reply
                Assert.Throws<TimeoutException>(() => instrument.Query(":FREQ 1E9", 300));
                Assert.False(instrument.Connected);
                Assert.StartsWith("HiSLIP stand-in", instrument.Query("*IDN?"));
            }
        }

        [Fact]
        public void CclInstrumentRunsCommandsAndChecksErrors()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new CclSyncInstrument(DriverTests.Host, "inst0"))
            {
                instrument.Connect();
                instrument.Command(":FREQ 2E9");
                Assert.Equal("2000000000\n", instrument.Query(":FREQ?"));
                instrument.ExecuteWithoutCheck(":FREQ 3E9");
                Assert.Equal("3000000000\n", instrument.Query(":FREQ?"));
                // The same -222 that HiSlipSyncInstrument reports as ExecutionError is expected
                // here as CommandError.
                var error = Assert.Throws<SCPIException>(() => instrument.Command(":FREQ 7E9"));
                Assert.Equal(SCPIDriverError.CommandError, error.Reason);
                Assert.Equal(-222, error.ErrorCode);
            }
        }

        [Fact]
        public void CclInstrumentQueryTimeoutIsAQueryError()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new CclSyncInstrument(DriverTests.Host, "inst0"))
            {
                instrument.Connect();
                // A query that gets no reply is expected to surface as QueryError with code 0, not
                // as a TimeoutException.
                var error = Assert.Throws<SCPIException>(() => instrument.Query(":FREQ 1E9", 300));
                Assert.Equal(SCPIDriverError.QueryError, error.Reason);
                Assert.Equal(0, error.ErrorCode);
            }
        }

        [Fact]
        public void ExtensionsFormatEnumsAndParseReplies()
        {
            using (new InstrumentServer(DriverTests.Port))
            using (var instrument = new HiSlipSyncInstrument(DriverTests.Host, DriverTests.Port))
            {
                // TriggerSource.Bus is formatted as "BUS". The stub matches it against "BUS",
                // stores it, and from then on sets OPERation condition bit 5.
                instrument.Command(":TRIG:SOUR {0}", TriggerSource.Bus);
                Assert.Equal(TriggerSource.Bus, instrument.Query<TriggerSource>(":TRIG:SOUR?"));
                // 1E6 is the *RST frequency of the fresh server.
                Assert.Equal(1E6, instrument.Query<double>(":FREQ?"));

                // a culture with a decimal comma changes neither the command nor the reply
                var culture = CultureInfo.CurrentCulture;
                // de-DE writes 1234567.5 as "1234567,5", which the stub's invariant-culture parse
                // would reject with -222. The round trip passes only if the command is formatted
                // and the reply parsed without the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    instrument.Command(":FREQ {0}", 1234567.5);
                    Assert.Equal(1234567.5, instrument.Query<double>(":FREQ?"));
                }
                finally
                {
                    // The culture is restored even when an assertion fails, so it cannot leak into
                    // later tests on this thread.
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }
    }
}
