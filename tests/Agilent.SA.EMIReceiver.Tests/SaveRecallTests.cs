/*
 * Checks saving and recalling through the Save and Recall menus and the remote memory commands:
 * menu contents for each measurement, state files that bring back traces and settings, and the
 * running state of the scan. It also covers preset and power-on behaviour, settings shared between
 * measurements, and the folder correction import reads from. Each test opens its own host session,
 * and saved files land in that session's platform state folder, so file names repeat freely
 * between tests. Some tests look past the menus into the data dictionary, the serializers or a
 * state file on disk to see what a command changed.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.SA.Application;
using Agilent.SA.Serialize;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class SaveRecallMenuTests
    {
        /// <summary>
        /// screen.png exists right after Save opens, so the screen is captured when the menu opens,
        /// not when Screen Image is pressed. In the frequency scan, Trace is disabled and Data
        /// shows its current item. Choosing Limit 4 under Data Type changes that item, which the
        /// Save menu shows after Back.
        /// </summary>
        [Fact]
        public void SaveCapturesTheScreenAndShowsTheSelectedItem()
        {
            using (var host = Host.Start())
            {
                Assert.Equal(new[] { "== Save ==", "  0 State", "  1 Trace [disabled]", "  2 Data | Trace 1", "  3 Screen Image" }, host.Run("!Save"));
                Assert.True(File.Exists(Path.Combine(host.Platform.StateFolder, "screen.png")));
                Assert.Equal("== Export Data ==", host.Run("!Data")[0]);
                Assert.IsType<Measurements.FrequencyScan.FreqScanViewContainer>(((Measurements.FrequencyScan.FreqScanExportDataPanelInfo)host.Menu.Panel).View);
                host.Lines("!Data Type", "!Limit", "!Limit", "!Limit 4");
                Assert.Contains("  2 Data | Limit 4", host.Run("!Back"));
            }
        }

        /// <summary>
        /// Each row gives a measurement, the Data item Save should show for it, and how its Trace
        /// key should look; only the disturbance analyzer enables Trace. Save is already open when
        /// :CONF switches the measurement, so each row also checks that the open menu is rebuilt.
        /// </summary>
        [Theory]
        [InlineData("DAN", "  2 Data | All Traces", "  1 Trace")]
        [InlineData("MON", "  2 Data | Trace 1", "  1 Trace [disabled]")]
        [InlineData("APD", "  2 Data | Trace- Meas", "  1 Trace [disabled]")]
        [InlineData("SCH", "  2 Data | Amptd Corr 1", "  1 Trace [disabled]")]
        public void SaveMenuFollowsTheMeasurement(string conf, string data, string trace)
        {
            using (var host = Host.Start())
            {
                host.Run("!Save");
                host.Run(":CONF:" + conf);
                var menu = host.Menu.Render();
                Assert.Contains(data, menu);
                Assert.Contains(trace, menu);
                host.Run("!Data");
                // Assert.Same holds the monitor's export panel to the very application object of
                // the session.
                if (conf == "MON") Assert.Same(host.App, ((Measurements.EmiExportDataPanelInfo)host.Menu.Panel).Application);
                if (conf == "DAN") Assert.Contains("  0 Trace | Trace 1 [disabled]", host.Lines("!Back", "!Trace"));
            }
        }

        /// <summary>
        /// Recall shows the same Data item as Save, except in the disturbance analyzer, where it
        /// reads Trace instead of All Traces. Trace is again enabled only there, and Data opens the
        /// import panel in every case.
        /// </summary>
        [Theory]
        [InlineData("FSC", "  2 Data | Trace 1")]
        [InlineData("SCH", "  2 Data | Amptd Corr 1")]
        [InlineData("DAN", "  2 Data | Trace")]
        [InlineData("MON", "  2 Data | Trace 1")]
        [InlineData("APD", "  2 Data | Trace- Meas")]
        public void RecallMenuFollowsTheMeasurement(string conf, string data)
        {
            using (var host = Host.Start())
            {
                host.Run(":CONF:" + conf);
                var menu = host.Run("!Recall");
                Assert.Contains(data, menu);
                Assert.Contains(conf == "DAN" ? "  1 Trace" : "  1 Trace [disabled]", menu);
                Assert.Equal("== Import Data ==", host.Run("!Data")[0]);
            }
        }

        /// <summary>
        /// A state saved in the strip chart is recalled while the frequency scan is active. The
        /// recall switches back to the chart, and the menu after Back must already be the chart's
        /// version, with no error lines.
        /// </summary>
        [Fact]
        public void RecallMenuIsBuiltAgainWhenTheRecalledStateSwitchesTheMeasurement()
        {
            using (var host = Host.Start())
            {
                host.Lines(":CONF:SCH", "!Save", "!State", ":CONF:FSC", "!Recall");
                Assert.DoesNotContain(host.Lines("!State", "!Back"), l => l.StartsWith("ERROR"));
                Assert.Equal("SCHart", host.Answer(":CONF?"));
                Assert.Contains("  2 Data | Amptd Corr 1", host.Menu.Render());
            }
        }
    }

    public class StateFileTests
    {
        /// <summary>
        /// A third trace of 1200 values checks that long traces survive a save. The values are
        /// formatted with the invariant culture so a decimal comma can't split a number: 0.5 stays
        /// 0.5 and never becomes 0,5. Changes written to y.state must not leak into a load of
        /// x.state. The load leaves the scan stopped, as it was when x.state was saved.
        /// </summary>
        [Fact]
        public void LoadedTracesAndSettingsComeBackFromAStateFile()
        {
            using (var host = Host.Start())
            {
                string longTrace = string.Join(",", Enumerable.Range(0, 1200).Select(i => (i * 0.5).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                host.Lines(":INIT:CONT OFF", ":TRAC TRACE1,1,2,3", ":TRAC TRACE2,4,5,6", ":TRAC TRACE3," + longTrace);
                host.Lines(":EMC:STAN MIL", ":MMEM:STOR:STAT \"x.state\"");
                host.Lines(":TRAC TRACE1,7,8,9", ":EMC:STAN NONE", ":MMEM:STOR:STAT \"y.state\"");
                host.Run(":MMEM:LOAD:STAT \"x.state\"");
                Assert.Equal("1,2,3", host.Answer(":TRAC? TRACE1"));
                Assert.Equal("4,5,6", host.Answer(":TRAC? TRACE2"));
                Assert.Equal(longTrace, host.Answer(":TRAC? TRACE3"));
                Assert.Equal("MIL", host.Answer(":EMC:STAN?"));
                Assert.Equal(RunState.Stopped, host.App.CurrentMeasurement.State);
            }
        }

        /// <summary>
        /// The state is saved while the scan is running, the scan is aborted, and the load is
        /// expected to start it again.
        /// </summary>
        [Fact]
        public void ScanIsRestartedWhenSavedRunningAndLeftStoppedForOldFiles()
        {
            using (var host = Host.Start())
            {
                host.Run(":MMEM:STOR:STAT \"running.state\"");
                host.Run(":ABOR");
                host.Run(":MMEM:LOAD:STAT \"running.state\"");
                Assert.Equal(RunState.Running, host.App.CurrentMeasurement.State);

                string path = Path.Combine(host.Platform.StateFolder, "running.state");
                // The saved file is read back with BinaryFormatter and the IsScanStopped entry is
                // removed from the FSCan table inside the EMIReceiver table. The file is then
                // written again, so it lacks that entry, and loading such a file leaves the scan
                // stopped.
                Hashtable file;
                using (var stream = File.OpenRead(path)) file = (Hashtable)new BinaryFormatter().Deserialize(stream);
                ((Hashtable)((Hashtable)file["EMIReceiver"])["FSCan"]).Remove(NameStrings.IsScanStopped);
                using (var stream = File.Create(path)) new BinaryFormatter().Serialize(stream, file);
                host.Run(":MMEM:LOAD:STAT \"running.state\"");
                Assert.Equal(RunState.Stopped, host.App.CurrentMeasurement.State);
            }
        }

        /// <summary>
        /// The same state is saved as dan.state and dan.dat, and then one :INIT fills trace 1 with
        /// 100 points. Loading the .state file keeps those 100 points, so it carries no disturbance
        /// data. The .dat file brings back the 50-point trace held at save time.
        /// </summary>
        [Fact]
        public void DisturbanceDataIsLeftOutOfStateFilesOnly()
        {
            using (var host = Host.Start("--meas", "DANalyzer"))
            {
                host.Lines(":INIT:CONT OFF", ":MMEM:STOR:STAT \"dan.state\"", ":MMEM:STOR:STAT \"dan.dat\"", ":INIT");
                Assert.Equal(100, host.Answer(":TRAC? TRACE1").Split(',').Length);
                host.Run(":MMEM:LOAD:STAT \"dan.state\"");
                Assert.Equal(100, host.Answer(":TRAC? TRACE1").Split(',').Length);
                host.Run(":MMEM:LOAD:STAT \"dan.dat\"");
                Assert.Equal(50, host.Answer(":TRAC? TRACE1").Split(',').Length);
            }
        }
    }

    public class PresetTests
    {
        /// <summary>
        /// *RST returns the EMC standard, meter dwell, detector and continuous sweep to their
        /// defaults, stops the strip chart and the disturbance analyzer, and empties the analyzer's
        /// data trace. The identity model keeps its value, unlike with Restore Mode Defaults.
        /// </summary>
        [Fact]
        public void ResetRestoresDefaultsAndLeavesChartAndAnalyzerStopped()
        {
            using (var host = Host.Start())
            {
                host.Lines(":EMC:STAN MIL", ":SENS:MET:DET:DWEL 0.5", ":SENS:MET1:DET QPE", ":DIAG:IDN:MOD ESU");
                host.Lines(":CONF:DAN", ":INIT", ":CONF:SCH", ":CONF:FSC");
                // The chart is restarted directly so it is running in the background when *RST
                // arrives.
                host.App.GetMeasurement("SCHart").Restart();
                host.Run("*RST");
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                Assert.Equal("0.1", host.Answer(":SENS:MET:DET:DWEL?"));
                Assert.Equal("POS", host.Answer(":SENS:MET1:DET?"));
                Assert.Equal("ESU", host.Answer(":DIAG:IDN:MOD?"));
                Assert.Equal("1", host.Answer(":INIT:CONT?"));
                Assert.Equal(RunState.Stopped, host.App.GetMeasurement("SCHart").State);
                Assert.Equal(RunState.Stopped, host.App.GetMeasurement("DANalyzer").State);
                Assert.Empty(((SAListParameterArray<float>)host.App.GetMeasurement("DANalyzer").DataDictionary[Measurements.DisturbanceAnalyzer.NameStrings.DataTrace]).First().Value);
            }
        }

        /// <summary>
        /// A mode preset, given remotely or by key, sets the standard back to its preset target but
        /// keeps a running strip chart running.
        /// </summary>
        [Theory]
        [InlineData(":SYST:PRES")]
        [InlineData("!Mode Preset")]
        public void ModePresetLeavesTheChartRunning(string preset)
        {
            using (var host = Host.Start())
            {
                host.Lines(":EMC:STAN MIL");
                host.App.GetMeasurement("SCHart").Restart();
                host.Run(preset);
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                Assert.Equal(RunState.Running, host.App.GetMeasurement("SCHart").State);
            }
        }

        /// <summary>
        /// Three sessions share one new temporary state folder, and each new session acts as a
        /// restart. The first checks that the power-on recall ran, then sets the identity model,
        /// the preset target and the active standard. The second finds the first two kept, with the
        /// standard at CISPR rather than NONE or the MIL target, and then restores mode defaults.
        /// The third shows that the restore also cleared the kept identity model.
        /// </summary>
        [Fact]
        public void PowerOnPersistentSettingsSurviveARestart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "modehost-tests", System.Guid.NewGuid().ToString("N"));
            using (var host = new ModeHost.HostSession(new[] { "--set", "StateFolder=" + folder }))
            {
                Assert.True(host.App.DataDictionary.SafeGet<IBooleanParameter>("PonPersistentRecallDone").Value);
                host.Lines(":DIAG:IDN:MOD ESL", ":EMC:STAN:PRES MIL", ":EMC:STAN NONE");
            }
            using (var host = new ModeHost.HostSession(new[] { "--set", "StateFolder=" + folder }))
            {
                Assert.StartsWith("Rohde&Schwarz,ESL-", host.Answer("*IDN?"));
                Assert.Equal("MIL", host.Answer(":EMC:STAN:PRES?"));
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                host.Lines("!Mode Setup", "!More", "!Restore Mode Defaults", "!OK");
            }
            using (var host = new ModeHost.HostSession(new[] { "--set", "StateFolder=" + folder }))
            {
                Assert.Equal("OFF", host.Answer(":DIAG:IDN:MOD?"));
            }
        }

        /// <summary>
        /// The align restart flag of the frequency scan is set by hand each time. It is then
        /// cleared once by switching the platform container to the same application and once by a
        /// mode preset.
        /// </summary>
        [Fact]
        public void PresetAndApplicationSwitchClearTheAlignRestartFlag()
        {
            using (var host = Host.Start())
            {
                var flag = host.App.GetMeasurement("FSCan").DataDictionary.SafeGet<IBooleanParameter>(NameStrings.MeasRestartTriggeredByAlign);
                flag.Value = true;
                host.Platform.Container.SwitchTo(host.App);
                Assert.False(flag.Value);
                flag.Value = true;
                host.Run(":SYST:PRES");
                Assert.False(flag.Value);
            }
        }
    }

    public class SharedSettingTests
    {
        /// <summary>
        /// Switching to the chart keeps the shared 500 MHz center but shows a 30 MHz start, not the
        /// 100 MHz set in the scan. The 600 MHz center set in the chart reaches the monitor. The
        /// analyzer shows its own 1 GHz center, and the 700 MHz set there does not reach the
        /// monitor. Back in the scan the start is still 100 MHz.
        /// </summary>
        [Fact]
        public void SharedSettingsFollowAcrossMeasurementsExceptTheirOwners()
        {
            using (var host = Host.Start())
            {
                host.Lines(":FREQ:CENT 500e6", ":FREQ:STAR 100e6", ":CONF:SCH");
                Assert.Equal("500000000", host.Answer(":FREQ:CENT?"));
                Assert.Equal("30000000", host.Answer(":FREQ:STAR?"));
                host.Lines(":FREQ:CENT 600e6", ":CONF:DAN");
                Assert.Equal("1000000000", host.Answer(":FREQ:CENT?"));
                host.Lines(":FREQ:CENT 700e6", ":CONF:MON");
                Assert.Equal("600000000", host.Answer(":FREQ:CENT?"));
                host.Run(":CONF:FSC");
                Assert.Equal("100000000", host.Answer(":FREQ:STAR?"));
            }
        }

        /// <summary>
        /// :MMEM:LOAD:CORR:DDIR picks the folder the file name is read from: EMCL uses the EMC
        /// Limits and Ampcor subfolder and DEF the plain Ampcor folder. Each folder holds an
        /// ant.csv with different data. The set number counts from 1 on the command and from 0 in
        /// Tables, so set 2 lands in Tables[1]. Lines are flattened into one array, so 30e6,10 and
        /// 1e9,12 give 30e6, 10, 1e9, 12.
        /// </summary>
        [Fact]
        public void CorrectionImportReadsFromTheChosenFolder()
        {
            using (var host = Host.Start())
            {
                string emc = Path.Combine(host.Platform.StateFolder, "EMC Limits and Ampcor", "Ampcor");
                string plain = Path.Combine(host.Platform.StateFolder, "Ampcor");
                Directory.CreateDirectory(emc);
                Directory.CreateDirectory(plain);
                File.WriteAllText(Path.Combine(emc, "ant.csv"), "30e6,10\n1e9,12\n");
                File.WriteAllText(Path.Combine(plain, "ant.csv"), "30e6,20\n");
                var serializer = (CorrectionDataSerializer)host.App.DataSerializers[DataContainerType.Collection];
                host.Lines(":MMEM:LOAD:CORR:DDIR EMCL", ":MMEM:LOAD:CORR 2,\"ant.csv\"");
                Assert.Equal(new[] { 30e6, 10, 1e9, 12 }, serializer.Tables[1]);
                Assert.Null(serializer.LastFilePath);
                host.Lines(":MMEM:LOAD:CORR:DDIR DEF", ":MMEM:LOAD:CORR 3,\"ant.csv\"");
                Assert.Equal(new[] { 30e6, 20 }, serializer.Tables[2]);
            }
        }
    }
}
