/*
 * Checks how run-control commands and front-panel keys act on each measurement, reading RunState
 * and MeasurementCount straight from the host's application. MeasurementCount rises by one for
 * each completed measurement, so tests compare it before and after a command to show whether a
 * measurement ran. The helpers read the last TRACE1 point as an invariant-culture number and look
 * a measurement up by name, casting it to MeasurementBase.
 */
using System.Linq;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class MeasurementControlTests
    {
        private static double LastPoint(ModeHost.HostSession host)
        {
            return double.Parse(host.Answer(":TRAC? TRACE1").Split(',').Last(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static MeasurementBase Meas(ModeHost.HostSession host, string name) { return (MeasurementBase)host.App.GetMeasurement(name); }

        [Theory]
        [InlineData("FSC", "FSCan")]
        [InlineData("SCH", "SCHart")]
        [InlineData("DAN", "DANalyzer")]
        public void ContinuousModeIsSetAndQueriedPerMeasurement(string conf, string name)
        {
            using (var host = Host.Start())
            {
                host.Run(":CONF:" + conf);
                // Every measurement starts continuous; turning that off stops the measurement, and
                // turning it on runs it again.
                Assert.Equal("1", host.Answer(":INIT:CONT?"));
                host.Run(":INIT:CONT OFF");
                Assert.Equal("0", host.Answer(":INIT:CONT?"));
                Assert.Equal(RunState.Stopped, Meas(host, name).State);
                host.Run(":INIT:CONT ON");
                Assert.Equal("1", host.Answer(":INIT:CONT?"));
                Assert.Equal(RunState.Running, Meas(host, name).State);
            }
        }

        [Fact]
        public void InitiateTakesOneScanThatTheTraceShows()
        {
            using (var host = Host.Start())
            {
                host.Run(":INIT:CONT OFF");
                int before = Meas(host, "FSCan").MeasurementCount;
                // With continuous off, a new signal level is not seen until INIT: the last point
                // stays near 66.99, then rises 20 dB to near 86.99 after one scan.
                host.Platform.Database["SignalLevel"] = -20.0;
                Assert.InRange(LastPoint(host), 66.98, 67.0);
                host.Run(":INIT");
                Assert.Equal(before + 1, Meas(host, "FSCan").MeasurementCount);
                Assert.InRange(LastPoint(host), 86.98, 87.0);
            }
        }

        [Fact]
        public void InitiateFscanMakesTheScanCurrentAndClearStartNeedsIt()
        {
            using (var host = Host.Start("--meas", "SCHart"))
            {
                int scans = Meas(host, "FSCan").MeasurementCount;
                // Under the strip chart, CLE neither switches to the scan nor starts one, because
                // the scan is not current.
                host.Run(":INIT:FSC:CLE");
                Assert.Equal("SCHart", host.Answer(":CONF?"));
                Assert.Equal(scans, Meas(host, "FSCan").MeasurementCount);
                // INIT:FSC makes the scan current and runs it once.
                host.Run(":INIT:FSC");
                Assert.Equal("FSCan", host.Answer(":CONF?"));
                Assert.Equal(scans + 1, Meas(host, "FSCan").MeasurementCount);
                scans = Meas(host, "FSCan").MeasurementCount;
                // Once the scan is current, CLE runs one scan and leaves
                // SeqTriggerByClearListStart false.
                host.Run(":INIT:FSC:CLE");
                Assert.Equal(scans + 1, Meas(host, "FSCan").MeasurementCount);
                Assert.False(host.App.GetMeasurement("FSCan").DataDictionary.SafeGet<IBooleanParameter>(NameStrings.SeqTriggerByClearListStart).Value);
            }
        }

        [Theory]
        [InlineData("FSC", "FSCan", ":ABOR")]
        [InlineData("FSC", "FSCan", ":SENS:FSC:SCAN:ABOR")]
        [InlineData("SCH", "SCHart", ":SENS:SCH:ABOR")]
        [InlineData("APD", "APD", ":INIT:ABOR")]
        [InlineData("DAN", "DANalyzer", ":ABOR")]
        [InlineData("MON", "MONitor", ":ABOR")]
        public void AbortStopsTheCurrentMeasurement(string conf, string name, string abort)
        {
            using (var host = Host.Start())
            {
                host.Run(":CONF:" + conf);
                Assert.Equal(RunState.Running, Meas(host, name).State);
                host.Run(abort);
                Assert.Equal(RunState.Stopped, Meas(host, name).State);
            }
        }

        [Theory]
        [InlineData("FSC", "FSCan")]
        [InlineData("APD", "APD")]
        [InlineData("DAN", "DANalyzer")]
        public void PauseAndResume(string conf, string name)
        {
            using (var host = Host.Start())
            {
                host.Run(":CONF:" + conf);
                host.Run(":INIT:PAUS");
                Assert.Equal(RunState.Paused, Meas(host, name).State);
                host.Run(":INIT:RES");
                Assert.Equal(RunState.Running, Meas(host, name).State);
            }
        }

        [Fact]
        public void StripChartResumesByRestarting()
        {
            using (var host = Host.Start("--meas", "SCHart"))
            {
                int count = Meas(host, "SCHart").MeasurementCount;
                // The strip chart resumes by starting a new measurement, so its count rises by
                // one.
                host.Run(":INIT:RES");
                Assert.Equal(count + 1, Meas(host, "SCHart").MeasurementCount);
            }
        }

        [Theory]
        [InlineData("FSCan")]
        [InlineData("SCHart")]
        [InlineData("DANalyzer")]
        public void SingleContinuousAndRestartKeys(string name)
        {
            using (var host = Host.Start("--meas", name))
            {
                MeasurementBase scan = Meas(host, name);
                // The first Single stops the continuous run; the second Single adds one
                // measurement, and Cont with Restart add two more, which gives count + 3.
                host.Run("!Single");
                Assert.Equal(RunState.Stopped, scan.State);
                int count = scan.MeasurementCount;
                host.Run("!Single");
                Assert.Equal(count + 1, scan.MeasurementCount);
                host.Run("!Cont");
                Assert.Equal(RunState.Running, scan.State);
                host.Run("!Restart");
                Assert.Equal(count + 3, scan.MeasurementCount);
            }
        }

        [Fact]
        public void SwitchingAwayAbortsTheScanAndRetargetsTheSignalList()
        {
            using (var host = Host.Start())
            {
                // The signal list has one entry under the scan and none once the strip chart is
                // current, and by then the scan is stopped.
                Assert.Equal("1", host.Answer(":CALC:SLIS:COUN?"));
                host.Run(":CONF:SCH");
                Assert.Equal(RunState.Stopped, Meas(host, "FSCan").State);
                Assert.Equal("0", host.Answer(":CALC:SLIS:COUN?"));
            }
        }
    }
}
