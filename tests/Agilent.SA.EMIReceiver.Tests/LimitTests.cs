/*
 * Checks limit lines through three command trees that reach the same storage: :CALC:LLIN,
 * :CALC:FSC:LLIN and :CALC:LIM. A value written on one tree is read back on another, so each
 * assertion also shows that the aliases share state. Fail results are checked against the current
 * measurement, and only line suffixes 1 to 6 are accepted.
 */
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class LimitTests
    {
        [Fact]
        public void LimitLinesAreStoredCopiedAndDeletedOnAllThreeTrees()
        {
            using (var host = Host.Start())
            {
                host.Run(":CALC:LLIN1:UPP 60,60,60");
                Assert.Equal("60,60,60", host.Answer(":CALC:LLIN1:UPP?"));
                // The point count is three, one for each value written.
                Assert.Equal("3", host.Answer(":CALC:LLIN1:CONT:POIN?"));
                Assert.Equal("3", host.Answer(":CALC:FSC:LLIN1:UPP:POIN?"));
                host.Run(":CALC:LLIN2:DESC \"CISPR 22 B\"");
                host.Run(":CALC:FSC:LLIN2:COMM \"quasi peak\"");
                Assert.Equal("\"CISPR 22 B\"", host.Answer(":CALC:LIM2:NAME?"));
                Assert.Equal("\"quasi peak\"", host.Answer(":CALC:LIM2:COMM?"));
                // A 301-character description is refused with error -150 as the only printed line.
                Assert.Equal(new[] { "ERROR -150,\"String data error\"" }, host.Run(":CALC:LLIN2:DESC \"" + new string('x', 301) + "\""));
                host.Run(":CALC:LIM3:COPY LINE1");
                Assert.Equal("60,60,60", host.Answer(":CALC:FSC:LLIN3:UPP?"));
                host.Run(":CALC:FSC:LLIN3:DEL");
                Assert.Equal("0", host.Answer(":CALC:LLIN3:UPP:POIN?"));
                host.Run(":CALC:LLIN4:BUIL TRACE1");
                // BUIL TRACE1 copies every trace point, giving 101 points.
                Assert.Equal("101", host.Answer(":CALC:LLIN4:CONT:POIN?"));
                // ALL:DEL on the FSC tree empties every line, including those written on the plain
                // tree.
                host.Run(":CALC:FSC:LLIN:ALL:DEL");
                Assert.Equal("0", host.Answer(":CALC:LLIN1:UPP:POIN?"));
                Assert.Equal("0", host.Answer(":CALC:LLIN4:UPP:POIN?"));
            }
        }

        [Fact]
        public void FailIsAnsweredAgainstTheScanOrMonitorTraceOnly()
        {
            using (var host = Host.Start())
            {
                host.Run(":CALC:LLIN1:UPP 60,60");
                host.Run(":CALC:LLIN2:UPP 70,70");
                host.Run(":CALC:LLIN3:BUIL TRACE1");
                Assert.Equal("1", host.Answer(":CALC:LIM1:FAIL?"));
                Assert.Equal("0", host.Answer(":CALC:LIM2:FAIL?"));
                Assert.Equal("0", host.Answer(":CALC:LIM3:FAIL?"));
                Assert.Equal("0", host.Answer(":CALC:LIM4:FAIL?"));
                host.Run(":CONF:MON");
                host.Run(":CALC:LLIN1:UPP 40");
                Assert.Equal("1", host.Answer(":CALC:LIM1:FAIL?"));
                // Under the strip chart the same line answers 0, because fail is judged only
                // against the scan or monitor trace.
                host.Run(":CONF:SCH");
                Assert.Equal("0", host.Answer(":CALC:LIM1:FAIL?"));
            }
        }

        [Fact]
        public void OffsetUpdateMovesTheLineByItsOffsetOnce()
        {
            using (var host = Host.Start())
            {
                host.Run(":CALC:LLIN6:UPP 50");
                host.Run(":CALC:LLIN6:OFFS:Y -10");
                // The update moves 50 by the -10 offset to 40; a second update through the FSC
                // tree leaves 40, and the offset still reads -10.
                host.Run(":CALC:LLIN6:OFFS:UPD");
                Assert.Equal("40", host.Answer(":CALC:LLIN6:UPP?"));
                host.Run(":CALC:FSC:LLIN6:OFFS:UPD");
                Assert.Equal("40", host.Answer(":CALC:FSC:LLIN6:UPP?"));
                // Suffix 7 and above is refused with error -114 for settings, queries and updates
                // alike.
                foreach (string line in new[] { ":CALC:LLIN7:UPP 1", ":CALC:FSC:LLIN7:DESC?", ":CALC:LLIN7:OFFS:UPD", ":CALC:LLIN9:OFFS:Y 3" })
                    Assert.Equal(new[] { "ERROR -114,\"Header suffix out of range\"" }, host.Run(line));
                Assert.Equal("-10", host.Answer(":CALC:LLIN6:OFFS:Y?"));
            }
        }

        [Fact]
        public void MeasurementsWithoutLimitHandlersLeaveLinesAlone()
        {
            using (var host = Host.Start("--meas", "APD"))
            {
                host.Run(":CALC:LLIN1:UPP 1,2");
                host.Run(":CALC:LIM1:NAME \"apd line\"");
                Assert.Equal("\"apd line\"", host.Answer(":CALC:LLIN1:DESC?"));
                // Lines set under APD are not seen under the scan, which answers no points and an
                // empty description.
                host.Run(":CONF:FSC");
                Assert.Equal("0", host.Answer(":CALC:LLIN1:UPP:POIN?"));
                Assert.Equal("\"\"", host.Answer(":CALC:LLIN1:DESC?"));
            }
        }
    }
}
