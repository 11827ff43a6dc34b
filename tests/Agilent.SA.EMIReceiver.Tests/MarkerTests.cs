/*
 * Checks markers, delta markers, peak searches and preselector centring by remote command. The
 * default signal reads 66.99 at 1 GHz, and the assertions treat that as the trace peak. Noise
 * readings vary, so they are checked against ranges or by comparison rather than exact values.
 */
using System.Linq;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class MarkerTests
    {
        [Fact]
        public void MarkersAndDeltaMarkersReadTheTrace()
        {
            using (var host = Host.Start())
            {
                host.Run(":CALC:MARK2 ON");
                Assert.Equal("1", host.Answer(":CALC:MARK2?"));
                host.Run(":CALC:MARK1:X 1e9");
                Assert.Equal("1000000000", host.Answer(":CALC:MARK1:X?"));
                // The marker at 1 GHz sits on the signal and reads its 66.99 level.
                Assert.Equal("66.99", host.Answer(":CALC:MARK1:Y?"));
                host.Run(":CALC:DELT3:X 30e6");
                double noise = double.Parse(host.Answer(":CALC:DELT3:Y?"), System.Globalization.CultureInfo.InvariantCulture);
                // The delta reading at 30 MHz is noise, so only a 4 dB window is checked.
                Assert.InRange(noise, -62.0, -58.0);
            }
        }

        [Fact]
        public void PeakSearchesMoveMonitorMarkersAndLeaveScanMarkers()
        {
            using (var host = Host.Start())
            {
                host.Run(":CALC:MARK1:X 30e6");
                // Under the scan, a peak search leaves the marker where it was set.
                host.Run(":CALC:MARK1:MAX");
                Assert.Equal("30000000", host.Answer(":CALC:MARK1:X?"));

                host.Run(":CONF:MON");
                host.Run(":CALC:MARK1:X 999.9e6");
                // Under the monitor, the search moves the marker from 999.9 MHz onto the 1 GHz
                // peak.
                host.Run(":CALC:MARK1:MAX");
                Assert.Equal("1000000000", host.Answer(":CALC:MARK1:X?"));
                // The next peak must lie below the main 66.99 peak, and its position is kept to
                // check that a left search moves lower in frequency.
                host.Run(":CALC:MARK1:MAX:NEXT");
                double next = double.Parse(host.Answer(":CALC:MARK1:Y?"), System.Globalization.CultureInfo.InvariantCulture);
                Assert.True(next < 66.99);
                double nextX = double.Parse(host.Answer(":CALC:MARK1:X?"));
                host.Run(":CALC:MARK1:MAX:LEFT");
                Assert.True(double.Parse(host.Answer(":CALC:MARK1:X?")) < nextX);
                host.Run(":CALC:MARK1:MIN");
                Assert.True(double.Parse(host.Answer(":CALC:MARK1:Y?"), System.Globalization.CultureInfo.InvariantCulture) <= next);
                // A delta-marker peak search also lands on 1 GHz, and a right search then moves
                // above it.
                host.Run(":CALC:DELT1:MAX:PEAK");
                Assert.Equal("1000000000", host.Answer(":CALC:DELT1:X?"));
                host.Run(":CALC:DELT1:MAX:RIGH");
                Assert.True(double.Parse(host.Answer(":CALC:DELT1:X?")) > 1e9);
            }
        }

        [Fact]
        public void PreselectorCentringIsTheScansUnderFscanAndTheCommonOneElsewhere()
        {
            using (var host = Host.Start())
            {
                // Under the scan, centring names the scan's preselector; under the strip chart,
                // the common advisory is printed.
                Assert.Contains(host.Run(":POW:PCEN"), l => l.StartsWith("ADVISORY FSCan scan preselector centered"));
                host.Run(":CONF:SCH");
                Assert.Contains(host.Run(":SENS:POW:RF:PCEN"), l => l.StartsWith("ADVISORY Preselector centered"));
                Assert.Equal("100000", host.Answer(":POW:PADJ?"));
            }
        }
    }
}
