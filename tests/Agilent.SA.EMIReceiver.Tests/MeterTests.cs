/*
 * Checks meters, receiver settings and meter menus of a started host, by remote command and by key
 * lines that begin with '!'. Readings follow the unit shift seen elsewhere: 66.99 and 86.99 are
 * the signal at its default and raised level, and a missing reading is -1000 dBm, printed as
 * -893.01 in the default unit. The peak-hold test waits on real time, so its sleeps must stay
 * longer than the 0.5 s adjustable hold it sets. Menu tests step through keys with Lines and read
 * the printed menu rows.
 */
using System.Linq;
using System.Threading;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class MeterTests
    {
        [Fact]
        public void MetersDetectorsAndDwellByRemote()
        {
            using (var host = Host.Start())
            {
                // Meter 1 is on and meter 2 off at start, and meter 2 starts with the QPE
                // detector.
                Assert.Equal("1", host.Answer(":DISP:MET?"));
                Assert.Equal("0", host.Answer(":DISP:MET2?"));
                host.Run(":DISP:MET2:STAT ON");
                Assert.Equal("1", host.Answer(":DISP:MET2?"));
                Assert.Equal("QPE", host.Answer(":SENS:MET2:DET?"));
                host.Run(":SENS:MET2:DET EAV");
                host.Run(":SENS:MET3:DET NEG");
                Assert.Equal("EAV", host.Answer(":SENS:MET2:DET?"));
                Assert.Equal("NEG", host.Answer(":SENS:MET3:DET?"));
                host.Run(":SENS:MET:DET:DWEL 0.5");
                Assert.Equal("0.5", host.Answer(":SENS:MET:DET:DWEL?"));
                host.Run(":SENS:MET:PHOL:ADJ 2.37");
                // The adjustable peak-hold time keeps one decimal, so 2.37 answers 2.4.
                Assert.Equal("2.4", host.Answer(":SENS:MET:PHOL:ADJ?"));
                host.Run(":SENS:MET:PHOL:RES:FREQ ON");
                Assert.Equal("1", host.Answer(":SENS:MET:PHOL:RES:FREQ?"));
            }
        }

        [Fact]
        public void MeterLimitFailsOnlyAboveTheReading()
        {
            using (var host = Host.Start())
            {
                // The meter limit defaults to 80.
                Assert.Equal("80", host.Answer(":CALC:MET:LIM?"));
                host.Run(":CALC:MET1:LIM 50");
                host.Run(":CALC:MET1:LIM:STAT ON");
                Assert.Equal("1", host.Answer(":CALC:MET1:LIM:STAT?"));
                // Meter 1 reads 66.99, above the limit of 50, so it fails; with a limit of 70 it
                // passes.
                Assert.Equal("1", host.Answer(":CALC:MET1:LIM:FAIL?"));
                host.Run(":CALC:MET1:LIM 70");
                Assert.Equal("0", host.Answer(":CALC:MET1:LIM:FAIL?"));
                // The all-meters query reports a fail only once meter 2 is on with a limit of 10.
                Assert.Equal("0", host.Answer(":CALC:MET:LIM:ALL:FAIL?"));
                host.Run(":DISP:MET2 ON");
                host.Run(":CALC:MET2:LIM 10");
                Assert.Equal("1", host.Answer(":CALC:MET:LIM:ALL:FAIL?"));
            }
        }

        [Theory]
        [InlineData("FSC", false)]
        [InlineData("SCH", true)]
        [InlineData("APD", true)]
        [InlineData("DAN", true)]
        public void UseLimitLineIsRefusedWhereMetersHaveNoLimitLines(string conf, bool refused)
        {
            using (var host = Host.Start())
            {
                host.Run(":CONF:" + conf);
                var printed = host.Run(":CALC:MET1:LIM:ULL LINE2");
                Assert.Equal(refused, printed.Contains("ERROR -230,\"Command not performed in this measurement\""));
                Assert.Equal(refused ? "OFF" : "LINE2", host.Answer(":CALC:MET1:LIM:ULL?"));
            }
        }

        [Fact]
        public void PowerAnswersThreeMetersInTheUnitAndMissingReadingsAsMinus1000Dbm()
        {
            using (var host = Host.Start())
            {
                // The three readings are meter 1's signal level and two missing readings; -893.01
                // in the default unit becomes -1000 in dBm, the same 106.99 shift the display grid
                // uses.
                var readings = host.Answer(":CALC:MET:POW?").Split(',');
                Assert.StartsWith("66.99", readings[0]);
                Assert.Equal(new[] { "-893.01", "-893.01" }, readings.Skip(1));
                // At start, current and peak answer the same.
                Assert.Equal(host.Answer(":CALC:MET:POW:CURR?"), host.Answer(":CALC:MET:POW:PEAK?"));
                host.Run(":UNIT:POW DBM");
                Assert.EndsWith(",-1000,-1000", host.Answer(":CALC:MET:POW?"));
            }
        }

        [Fact]
        public void AttenuationAndGainSettingsAnswerUnderTheirAliases()
        {
            using (var host = Host.Start())
            {
                // Each setting written under one header reads back under its alias, in both
                // directions.
                host.Run(":SENS:MET:ATT:AUTO ON");
                Assert.Equal("1", host.Answer(":INP:ATT:AUTO?"));
                host.Run(":SENS:MET:ATT:PROT ON");
                Assert.Equal("1", host.Answer(":SENS:FSC:FIN:ATT:PROT?"));
                host.Run(":INP:ATT:PROT OFF");
                Assert.Equal("0", host.Answer(":SENS:MET:ATT:PROT?"));
                host.Run(":INP:GAIN:AUTO ON");
                Assert.Equal("1", host.Answer(":SENS:MET:GAIN:AUTO?"));
            }
        }

        /// <summary>Two scans: the signal at -20 dBm, then at -40 dBm.</summary>
        private static void ScanHighThenLow(ModeHost.HostSession host)
        {
            // The last scan leaves the current reading at the low level, so any higher peak answer
            // must come from the hold.
            foreach (double level in new[] { -20.0, -40.0 })
            {
                host.Platform.Database["SignalLevel"] = level;
                host.Run(":INIT");
            }
        }

        [Fact]
        public void InfinitePeakHoldKeepsTheMaximumUntilResetOrANewFrequencyAndAdjustableResetsIt()
        {
            using (var host = Host.Start())
            {
                // The 0.5 s adjustable time is set first, so the later switch to ADJ has a short
                // hold that the 1.5 s sleep outlasts.
                host.Run(":SENS:MET:PHOL:ADJ 0.5");
                host.Run(":SENS:MET:PHOL:TYPE INF");
                ScanHighThenLow(host);
                // After 1.5 s, three times the adjustable time, the infinite hold still answers
                // 86.99.
                Thread.Sleep(1500);
                Assert.StartsWith("86.99", host.Answer(":CALC:MET:POW:PEAK?"));
                // Without reset on frequency a new centre keeps the held peak; once that reset is
                // on, the next change drops the peak to the current 66.99.
                host.Run(":FREQ:CENT 500e6");
                Assert.StartsWith("86.99", host.Answer(":CALC:MET:POW:PEAK?"));
                host.Run(":SENS:MET:PHOL:RES:FREQ ON");
                host.Run(":FREQ:CENT 1e9");
                Assert.StartsWith("66.99", host.Answer(":CALC:MET:POW:PEAK?"));
                ScanHighThenLow(host);
                Assert.StartsWith("86.99", host.Answer(":CALC:MET:POW:PEAK?"));
                // An explicit reset also drops the peak to the current reading.
                host.Run(":SENS:MET:PHOL:RES");
                Assert.StartsWith("66.99", host.Answer(":CALC:MET:POW:PEAK?"));
                ScanHighThenLow(host);
                Assert.StartsWith("86.99", host.Answer(":CALC:MET:POW:PEAK?"));
                // Switching to the adjustable hold lets the held peak expire during the sleep.
                host.Run(":SENS:MET:PHOL:TYPE ADJ");
                Thread.Sleep(1500);
                Assert.StartsWith("66.99", host.Answer(":CALC:MET:POW:PEAK?"));
            }
        }
    }

    /// <summary>
    /// Checks bandwidth type, receiver detectors and dwell time, each test starting from a fresh
    /// host.
    /// </summary>
    public class ReceiverSettingsTests
    {
        [Fact]
        public void BandwidthTypeFollowsTheEmcStandardRules()
        {
            using (var host = Host.Start())
            {
                // While an EMC standard is selected, PULS is refused with -221 and the type stays
                // NORM.
                Assert.Equal(new[] { "ERROR -221,\"Function not available while an EMC standard is selected\"" }, host.Run(":BAND:TYPE PULS"));
                Assert.Equal("NORM", host.Answer(":BAND:TYPE?"));
                host.Run(":EMC:STAN NONE");
                host.Run(":BAND:TYPE NOIS");
                Assert.Equal("NOIS", host.Answer(":BAND:RES:TYPE?"));
                // With the ESU identity, NOIS is not taken and the type stays NORM.
                host.Run(":DIAG:IDN:MOD ESU");
                host.Run(":BAND:TYPE NOIS");
                Assert.Equal("NORM", host.Answer(":BAND:TYPE?"));
                // CFIL selects the CISP standard and turns on the scan's RbwPulseMode; FFT then
                // clears the standard, and the type answers NORM.
                host.Run(":BAND:TYPE CFIL");
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                Assert.True(host.App.GetMeasurement("FSCan").DataDictionary.SafeGet<IBooleanParameter>(Measurements.FrequencyScan.NameStrings.RbwPulseMode).Value);
                host.Run(":BAND:TYPE FFT");
                Assert.Equal("NONE", host.Answer(":EMC:STAN?"));
                Assert.Equal("NORM", host.Answer(":BAND:TYPE?"));
            }
        }

        [Fact]
        public void ThreeReceiverDetectorsWithTheirConflicts()
        {
            using (var host = Host.Start())
            {
                Assert.Equal("POS", host.Answer(":DET:REC?"));
                // Quasi peak, CISPR average and RMS together, or average with CISPR average, are
                // refused, and the detector stays POS.
                Assert.Equal(new[] { "ERROR -221,\"Quasi peak, CISPR average and RMS cannot all be selected\"" }, host.Run(":DET:REC QPE,CAV,RMS"));
                Assert.Equal(new[] { "ERROR -221,\"Average cannot be combined with the CISPR average or RMS detector\"" }, host.Run(":DET:REC AVER,CAV,POS"));
                Assert.Equal("POS", host.Answer(":DET:REC:FUNC?"));
                host.Run(":DET:REC AVER,QPE,POS");
                Assert.Equal("AVER,QPE,POS", host.Answer(":DET:REC?"));
                // The OFF in the first slot is left out of the answer, and meter 1 then reads as
                // off.
                host.Run(":DET:REC OFF,CRMS,NEG");
                Assert.Equal("CRMS,NEG", host.Answer(":DET:REC?"));
                Assert.Equal("0", host.Answer(":DISP:MET1?"));
            }
        }

        [Fact]
        public void DwellTimeIsClippedTo10Milliseconds()
        {
            using (var host = Host.Start())
            {
                host.Run(":SWE:TIME 0.5");
                Assert.Equal("0.5", host.Answer(":SWE:TIME?"));
                // 1 ms is clipped to the 0.01 s lower limit with error 18, and MIN and MAX answer
                // 0.01 and 100.
                Assert.Equal(new[] { "ERROR 18,\"Data out of range; 0.001 clipped to lower limit 0.01\"" }, host.Run(":SWE:TIME 1ms"));
                Assert.Equal("0.01", host.Answer(":SWE:TIME?"));
                Assert.Equal("0.01", host.Answer(":SWE:TIME? MIN"));
                Assert.Equal("100", host.Answer(":SWE:TIME? MAX"));
            }
            using (var host = Host.Start("--set", "ProductFamily=Bench"))
            {
                // With the Bench family and ESU identity, 1 ms is accepted without output, and 50
                // µs is clipped to 0.0001 s.
                host.Run(":DIAG:IDN:MOD ESU");
                Assert.Empty(host.Run(":SWE:TIME 1ms"));
                Assert.Equal(new[] { "ERROR 18,\"Data out of range; 5E-05 clipped to lower limit 0.0001\"" }, host.Run(":SWE:TIME 50us"));
                Assert.Equal("0.01", host.Answer(":SWE:TIME?"));
            }
        }
    }

    /// <summary>
    /// Checks the meter menus by key lines, each pressing a key or entering a value, and reads the
    /// effect back by remote query.
    /// </summary>
    public class MeterMenuTests
    {
        [Fact]
        public void MeterMenusSetTheSelectedMeter()
        {
            using (var host = Host.Start())
            {
                // With meter 2 selected, EMI Average returns to the Meters menu, whose heading is
                // the first printed line, and the Detector menu then marks it selected.
                host.Lines("!Mode Setup", "!Meters Control", "!Meters", "!Select Meter", "!Meter 2", "!Meter", "!Detector");
                Assert.Equal("== Meters ==", host.Run("!EMI Average")[0]);
                Assert.Contains("  2 EMI Average [selected]", host.Run("!Detector"));
                // Entering 70 under Limit sets meter 2's limit, turns its limit on and leaves
                // meter 2 displayed.
                host.Lines("!Back", "!Limit", "=70");
                Assert.Equal("1", host.Answer(":DISP:MET2?"));
                Assert.Equal("EAV", host.Answer(":SENS:MET2:DET?"));
                Assert.Equal("70", host.Answer(":CALC:MET2:LIM?"));
                Assert.Equal("1", host.Answer(":CALC:MET2:LIM:STAT?"));
                host.Lines("!Use Limit Line", "!Limit 3");
                Assert.Equal("LINE3", host.Answer(":CALC:MET2:LIM:ULL?"));
                // After *RST the Average key acts on meter 1, so the reset selects meter 1 again.
                host.Lines("!Mode Setup", "!Meters Control", "!Meters", "!Detector", "*RST", "!Average");
                Assert.Equal("AVER", host.Answer(":SENS:MET1:DET?"));
            }
        }

        [Fact]
        public void DwellKnobPeakHoldAndAutorangeKeys()
        {
            using (var host = Host.Start())
            {
                // The '~' lines change an entered value by a step that depends on its size: 0.5
                // with ~3 gives 0.53, and 2 with ~2 gives 4.
                host.Lines("!Mode Setup", "!Meters Control", "!Dwell Time", "=0.5", "~3");
                Assert.Equal("0.53", host.Answer(":SWE:TIME?"));
                host.Lines("=2", "~2");
                Assert.Equal("4", host.Answer(":SWE:TIME?"));
                // The adjustable time keeps one decimal, so 3.33 becomes 3.3, and choosing
                // Infinite afterwards keeps that value.
                host.Lines("!Peak Hold Time", "!Adjustable", "=3.33", "!Infinite", "!Back");
                Assert.Equal("INF", host.Answer(":SENS:MET:PHOL:TYPE?"));
                Assert.Equal("3.3", host.Answer(":SENS:MET:PHOL:ADJ?"));
                // After two presses of Autorange, the row printed on Back reads Rng:On and
                // Pre:Off.
                host.Lines("!Autorange", "!Autorange");
                Assert.Contains("  4 Autorange | [Rng:On , Pre:Off]", host.Run("!Back"));
            }
        }

        [Fact]
        public void DisabledMeterKeysPostTheirAdvisories()
        {
            using (var host = Host.Start())
            {
                host.Lines("!Mode Setup", "!Meters Control", "!Meters");
                // Setting IsRemeasStopped to false makes the measurement count as running, which
                // disables the Meter key.
                host.App.GetMeasurement("FSCan").DataDictionary.SafeGet<IBooleanParameter>(NameStrings.IsRemeasStopped).Value = false;
                Assert.Contains("  1 Meter | On [disabled]", host.Run("!Back").Concat(host.Run("!Meters")));
                // Pressing the disabled key only prints the advisory, and meter 1 stays on.
                Assert.Equal("ADVISORY Not available while the measurement is running", host.Run("!Meter")[0]);
                Assert.Equal("1", host.Answer(":DISP:MET1?"));
                // Under the strip chart, Use Limit Line posts its own advisory instead of acting.
                host.Run(":CONF:SCH");
                host.Lines("!Mode Setup", "!Meters Control", "!Meters");
                Assert.Equal("ADVISORY Use Limit Line is not available in this measurement", host.Run("!Use Limit Line")[0]);
            }
        }
    }
}
