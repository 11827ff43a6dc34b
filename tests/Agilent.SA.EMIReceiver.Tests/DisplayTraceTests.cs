/*
 * Checks display grid levels, demodulation, trace transfer, span and input coupling by sending
 * command lines to a started host and comparing the replies. Each test starts its own host inside
 * a using block, so a setting carries forward only within that test. Run returns the printed lines
 * and Answer returns a query's reply. Several settings belong to the current measurement, so the
 * tests switch measurements with :CONF and check which values follow.
 */
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class DisplayTraceTests
    {
        [Fact]
        public void GridLevelsAreSetAndQueriedInTheYUnit()
        {
            using (var host = Host.Start())
            {
                Assert.Equal("36.99", host.Answer(":DISP:WIND:TRAC:Y:BOTT?"));
                Assert.Equal("-163.01", host.Answer(":DISP:WIND:TRAC:Y:BOTT? MIN"));
                Assert.Equal("136.99", host.Answer(":DISP:TRAC:Y:SCAL:TOP? DEF"));
                host.Run(":DISP:TRAC:Y:BOTT 20");
                // Switching to dBm shifts every answer by 106.99: the bottom of 20 reads -86.99,
                // the minimum of -163.01 reads -270 and the default of 36.99 reads -70.
                host.Run(":UNIT:POW DBM");
                Assert.Equal("-86.99", host.Answer(":DISP:WIND:TRAC:Y:BOTT?"));
                Assert.Equal("-270", host.Answer(":DISP:WIND:TRAC:Y:BOTT? MIN"));
                Assert.Equal("-70", host.Answer(":DISP:WIND:TRAC:Y:BOTT? DEF"));
                Assert.Equal("-170", host.Answer(":DISP:TRAC:Y:TOP? MIN"));
                host.Run(":CONF:MON");
                // The monitor keeps its own grid, and a top set in dBm is answered unchanged.
                host.Run(":DISP:WIND:TRAC:Y:TOP -10");
                Assert.Equal("-10", host.Answer(":DISP:TRAC:Y:TOP?"));
                // The strip chart answers NaN for the grid, both for the set value and for DEF.
                host.Run(":CONF:SCH");
                Assert.Equal("NaN", host.Answer(":DISP:WIND:TRAC:Y:TOP?"));
                Assert.Equal("NaN", host.Answer(":DISP:WIND:TRAC:Y:BOTT? DEF"));
            }
        }

        [Fact]
        public void DemodulationOfTheScanAndOfTheMonitorOnly()
        {
            using (var host = Host.Start())
            {
                host.Run(":DEM FM");
                Assert.Equal("FM", host.Answer(":SENS:DEM?"));
                // The AM set under the strip chart is not taken, and the monitor then also answers
                // OFF, so the FM set under the scan does not reach the monitor.
                host.Run(":CONF:SCH");
                host.Run(":DEM AM");
                Assert.Equal("OFF", host.Answer(":DEM?"));
                host.Run(":CONF:MON");
                Assert.Equal("OFF", host.Answer(":DEM?"));
                host.Run(":DEM AM");
                Assert.Equal("AM", host.Answer(":DEM?"));
            }
            // With TdscFpga false, the strip chart refuses FM without printing anything, and
            // demodulation stays OFF.
            using (var host = Host.Start("--set", "TdscFpga=false", "--meas", "SCHart"))
            {
                Assert.Empty(host.Run(":DEM FM"));
                Assert.Equal("OFF", host.Answer(":DEM?"));
            }
        }

        [Fact]
        public void TracesLoadAndAnswerInAsciiOrBlocks()
        {
            using (var host = Host.Start())
            {
                host.Run(":INIT:CONT OFF");
                host.Run(":TRAC TRACE2,1,2,3.5");
                Assert.Equal("1,2,3.5", host.Answer(":TRAC? TRACE2"));
                // In REAL,32 the answer is a definite-length block: #2 says two length digits
                // follow, and 12 says twelve bytes follow, four for each of the three points.
                host.Run(":FORM REAL,32");
                Assert.Equal("REAL,32", host.Answer(":FORM?"));
                Assert.Equal("#2123F8000004000000040600000", host.Answer(":TRAC? TRACE2"));
                // SWAP reverses the byte order within each 4-byte value, so the same three points
                // print with their bytes in the opposite order.
                host.Run(":FORM:BORD SWAP");
                Assert.Equal("#2120000803F0000004000006040", host.Answer(":TRAC? TRACE2"));
                // TRACE3 accepts block data; its eight bytes hold two values, which the INT,32 and
                // ASCII answers below read back as 1 and -2.
                host.Run(":TRAC TRACE3,#183F800000C0000000");
                host.Run(":FORM INT,32");
                host.Run(":FORM:BORD NORM");
                Assert.Equal("#1800000001FFFFFFFE", host.Answer(":TRAC? TRACE3"));
                host.Run(":FORM ASC");
                Assert.Equal("1,-2", host.Answer(":TRAC:DATA? TRACE3"));
                // TRACE1 refuses block data with error -168, and that error is the only line
                // printed.
                Assert.Equal(new[] { "ERROR -168,\"Block data not allowed\"" }, host.Run(":TRAC TRACE1,#14ABCD"));
            }
        }

        [Fact]
        public void SpanOfTheScanOrTheMonitorWithinSpanMax()
        {
            using (var host = Host.Start("--set", "SpanMax=5e9"))
            {
                Assert.Equal("970000000", host.Answer(":FREQ:SPAN?"));
                host.Run(":FREQ:SPAN 200e6");
                Assert.Equal("200000000", host.Answer(":FREQ:SPAN?"));
                // A 10 MHz span that leaves the start at 995 MHz shows that the scan is centred at
                // 1 GHz.
                host.Run(":FREQ:SPAN 10e6");
                Assert.Equal("995000000", host.Answer(":FREQ:STAR?"));
                host.Run(":CONF:MON");
                host.Run(":FREQ:SPAN 2e6");
                Assert.Equal("2000000", host.Answer(":FREQ:SPAN?"));
                // The monitor clips a span above SpanMax to the 5e9 given at start.
                host.Run(":FREQ:SPAN 1e12");
                Assert.Equal("5000000000", host.Answer(":SENS:FREQ:SPAN?"));
                // The strip chart answers the scan's 10 MHz span, not the monitor's clipped span.
                host.Run(":CONF:SCH");
                Assert.Equal("10000000", host.Answer(":FREQ:SPAN?"));
            }
        }

        /// <summary>
        /// Each row gives the RFInputACCoupling setting, family, identity, measurement, expected
        /// coupling and whether a -224 warning is printed; whenever the input lacks AC, coupling
        /// falls back to DC, and only the third row does so without the warning.
        /// </summary>
        [Theory]
        [InlineData("true", "E7774A", "OFF", "FSC", "AC", false)]
        [InlineData("false", "E7774A", "OFF", "FSC", "DC", true)]
        [InlineData("false", "E7774A", "ESU", "FSC", "DC", false)]
        [InlineData("false", "E7774A", "ESL", "SCH", "DC", true)]
        [InlineData("false", "Bench", "ESU", "FSC", "DC", true)]
        public void AcCouplingFallsBackToDcWhereTheInputLacksIt(string acInput, string family, string idn, string conf, string coupling, bool warned)
        {
            using (var host = Host.Start("--set", "RFInputACCoupling=" + acInput, "--set", "ProductFamily=" + family))
            {
                host.Run(":DIAG:IDN:MOD " + idn);
                host.Run(":CONF:" + conf);
                var printed = host.Run(":INP:COUP AC");
                // Only a printed line beginning ERROR -224 counts as the warning; any other
                // printed lines are ignored.
                Assert.Equal(warned, printed.Exists(l => l.StartsWith("ERROR -224")));
                Assert.Equal(coupling, host.Answer(":INP:COUP?"));
            }
        }
    }
}
