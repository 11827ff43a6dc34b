/*
 * Drives the EMI receiver mode through a host session to check the Mode Setup menus and the remote
 * commands behind them: EMC standard and its preset target, identity response, attenuator
 * protection, global settings, and the LISN and noise reduction panels that need a licence. Each
 * test opens its own session in a using block, so no setting leaks into the next test. Commands
 * starting with a colon go in as remote commands, and those starting with an exclamation mark
 * press the soft key with that label. The rendered menu lines come back for the assertions, and
 * each line carries the key position, the label, a value after the bar and state flags in
 * brackets.
 */
using System.Linq;
using Agilent.SA.Application;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class ModeSetupTests
    {
        /// <summary>
        /// The remote form and the menu form edit the same two settings: the active standard and
        /// the standard a preset returns to. The paths with and without :SENS answer alike, and
        /// CISP is the short reply for CISPR. Preset To sits at position 4 of the EMC Standard
        /// menu.
        /// </summary>
        [Fact]
        public void EmcStandardByRemoteAndByMenu()
        {
            using (var host = Host.Start())
            {
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                host.Run(":EMC:STAN MIL");
                Assert.Equal("MIL", host.Answer(":SENS:EMC:STAN:SEL?"));
                host.Run(":EMC:STAN:PRES NONE");
                Assert.Equal("NONE", host.Answer(":EMC:STAN:PRES?"));
                host.Lines("!Mode Setup", "!EMC Standard");
                // A choice returns to the parent menu, whose EMC Standard line shows the new
                // value. That is why the submenu has to be opened again before the next choice.
                Assert.Contains("  0 EMC Standard | None", host.Run("!None"));
                host.Run("!EMC Standard");
                Assert.Contains("  0 EMC Standard | CISPR", host.Run("!CISPR"));
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                host.Lines("!EMC Standard", "!Preset To");
                Assert.Contains("  4 Preset To | MIL", host.Run("!MIL"));
                Assert.Equal("MIL", host.Answer(":EMC:STAN:PRES?"));
            }
        }

        /// <summary>
        /// Two separate locks are checked. A running frequency mask scan disables the standard keys
        /// with a running-measurement advisory. After :ABOR, the time domain scan type still
        /// refuses them with its own advisory. A press on a disabled key answers with an ADVISORY
        /// line first and leaves the value unchanged.
        /// </summary>
        [Fact]
        public void EmcStandardKeysLockForFrequencyMaskAndRunningAnalyzer()
        {
            using (var host = Host.Start())
            {
                host.Run(":SENS:FSC:SCAN:TYPE FMAS");
                Assert.Contains("  0 None [disabled]", host.Lines("!Mode Setup", "!EMC Standard"));
                Assert.Equal("ADVISORY Not available while the measurement is running", host.Run("!None")[0]);
                host.Run(":ABOR");
                Assert.Equal("ADVISORY Function not available in time domain scan", host.Run("!None")[0]);
                // The running disturbance analyzer disables every standard key but keeps CISPR
                // flagged as selected. Aborting it unlocks MIL again.
                host.Run(":CONF:DAN");
                var menu = host.Lines("!Mode Setup", "!EMC Standard");
                Assert.Contains("  2 MIL [disabled]", menu);
                Assert.Contains("  1 CISPR [disabled,selected]", menu);
                host.Run(":ABOR");
                Assert.Contains("  2 MIL", host.Lines("!Back", "!EMC Standard"));
            }
        }

        /// <summary>
        /// Key numbers are positions on the page, so page 1 skips position 4 and page 2 shows
        /// Restore Mode Defaults at position 5.
        /// </summary>
        [Fact]
        public void ModeSetupPagesAndTheirKeys()
        {
            using (var host = Host.Start())
            {
                var page1 = host.Run("!Mode Setup");
                Assert.Equal(new[] { "== Mode Setup (page 1 of 2) ==", "  0 EMC Standard | CISPR", "  1 IDN Response | System", "  2 Meters Control",
                    "  3 Autorange Atten 10 dB Minimum | Off", "  5 Global Settings | (All Modes)", "  More" }, page1);
                Assert.Equal(new[] { "== Mode Setup (page 2 of 2) ==", "  5 Restore Mode Defaults", "  More" }, host.Run("!More"));
                // Choosing an identity model under IDN Response replaces the System reply to *IDN?
                // with that model's maker string.
                host.Lines("!More", "!IDN Response", "!ESR");
                Assert.StartsWith("Rohde&Schwarz,ESR-", host.Answer("*IDN?"));
                // One press toggles the key from the Off shown on page 1 to on, which the remote
                // query reads as 1.
                host.Run("!Autorange Atten 10 dB Minimum");
                Assert.Equal("1", host.Answer(":SENS:MET:ATT:PROT?"));
                Assert.Equal("== Meters Control ==", host.Run("!Meters Control")[0]);
                // Meters Control follows the same rule as the standard keys and locks while the
                // disturbance analyzer runs.
                host.Run(":CONF:DAN");
                Assert.Contains("  2 Meters Control [disabled]", host.Run("!Mode Setup"));
            }
        }

        /// <summary>
        /// :SYST:PRES copies the Preset To value into the active standard, so MIL becomes NONE.
        /// Restore Mode Defaults first asks for confirmation. Cancel leaves everything as it was,
        /// and OK resets the standard, its preset target and the identity model together.
        /// </summary>
        [Fact]
        public void PresetTakesThePresetToStandardAndRestoreModeDefaultsAsksFirst()
        {
            using (var host = Host.Start())
            {
                host.Lines(":EMC:STAN:PRES NONE", ":EMC:STAN MIL", ":SYST:PRES");
                Assert.Equal("NONE", host.Answer(":EMC:STAN?"));
                // The identity model is set here so the OK path can be shown to reset it to OFF as
                // well, not only the EMC settings.
                host.Lines(":EMC:STAN MIL", ":DIAG:IDN:MOD ESU", "!Mode Setup", "!More");
                Assert.Contains("? Restore all settings of this mode to their defaults? (!OK / !Cancel)", host.Run("!Restore Mode Defaults"));
                host.Run("!Cancel");
                Assert.Equal("MIL", host.Answer(":EMC:STAN?"));
                host.Lines("!Restore Mode Defaults", "!OK");
                Assert.Equal("CISP", host.Answer(":EMC:STAN?"));
                Assert.Equal("CISP", host.Answer(":EMC:STAN:PRES?"));
                Assert.Equal("OFF", host.Answer(":DIAG:IDN:MOD?"));
            }
        }

        /// <summary>
        /// The panel is cast to its concrete type so the help context of each key can be read, and
        /// the three numbers must match in order. A press turns Global EMC Std on and Restore
        /// Defaults puts it back to Off. After a mode preset, one press again gives On, so the
        /// preset leaves it Off.
        /// </summary>
        [Fact]
        public void GlobalSettingsKeysCarryTheModesHelpAndSwitchTheGlobals()
        {
            using (var host = Host.Start())
            {
                host.Lines("!Mode Setup", "!Global Settings");
                var panel = (EMIGlobalSettingsSoftPanelInfo)host.Menu.Panel;
                Assert.Equal(new[] { 32042, 32043, 32044 }, panel.Keys.Select(k => k.HelpContext));
                Assert.Contains("  1 Global EMC Std | On", host.Run("!Global EMC Std"));
                Assert.Contains("  1 Global EMC Std | Off", host.Run("!Restore Defaults"));
                host.Lines(":SYST:PRES", "!Mode Setup", "!Global Settings");
                Assert.Contains("  1 Global EMC Std | On", host.Run("!Global EMC Std"));
            }
        }
    }

    /// <summary>
    /// Without the licence, Mode Setup shows no LISN or noise reduction keys. These tests therefore
    /// reach both panels by activating their types directly through PanelBase.SetContext.
    /// </summary>
    public class LicensedMenuTests
    {
        /// <summary>
        /// Reads a mode-level setting from the application data dictionary by name. Because of the
        /// cast, an entry of another type fails the test with an exception rather than with an
        /// assertion.
        /// </summary>
        private static IDataObject Setting(ModeHost.HostSession host, string key) { return (IDataObject)host.App.DataDictionary[key]; }

        [Fact]
        public void LisnAndNoiseReductionKeysStayHiddenWithoutTheLicence()
        {
            using (var host = Host.Start())
            {
                Assert.DoesNotContain(host.Lines("!Mode Setup", "!More"), l => l.Contains("LISN") || l.Contains("Noise Reduction"));
                // The activated noise reduction panel is still built, but both its keys report not
                // visible, so rendering gives only the title line.
                PanelBase.SetContext(new SoftPanelActivationInfo(typeof(EmiNoiseReducPanelInfo)));
                Assert.Equal(new[] { false, false }, host.Menu.Panel.Keys.Select(k => k.Visible));
                Assert.Equal(new[] { "== Noise Reduction ==" }, host.Menu.Render());
            }
        }

        /// <summary>
        /// Choosing a LISN type opens that type's submenu, whose title is the first output line.
        /// The phase and protective earth keys inside it write UserPortLine and LISNPEarth.
        /// Continuous sweep is turned off first, because the type keys lock while the measurement
        /// runs.
        /// </summary>
        [Fact]
        public void LisnMenusSetTypePhaseEarthAndHighpass()
        {
            using (var host = Host.Start())
            {
                host.Run(":INIT:CONT OFF");
                PanelBase.SetContext(new SoftPanelActivationInfo(typeof(LisnControlPanelInfo), new object[] { host.App }));
                Assert.Equal("== ESH2-Z5 ==", host.Run("!ESH2-Z5")[0]);
                Assert.Equal(LISNType.ESH2_Z5, Setting(host, "LISNType").Value);
                host.Lines("!Phase L3", "!Protective Earth");
                Assert.Equal(UserPortLine.PhaseL3, Setting(host, "UserPortLine").Value);
                Assert.Equal(LISNPEarthNoOFF.Floated, Setting(host, "LISNPEarth").Value);
                Assert.Contains("  0 ESH2-Z5 [selected]", host.Run("!Back"));
                Assert.Equal("== ENV 216 ==", host.Run("!ENV 216")[0]);
                // Switching type puts the phase back to L1 even though L3 was chosen before, so
                // the phase is not carried from one LISN type to the next.
                Assert.Equal(UserPortLine.PhaseL1, Setting(host, "UserPortLine").Value);
                host.Lines("!Phase N", "!Highpass");
                Assert.Equal(UserPortLine.PhaseN, Setting(host, "UserPortLine").Value);
                Assert.Equal(true, Setting(host, "HighPassFilterMode").Value);
                Assert.Contains("  2 Off [selected]", host.Lines("!Back", "!Off"));
                Assert.Equal(LISNType.Off, Setting(host, "LISNType").Value);
                // A variant of the type is written straight into the dictionary. Pressing the
                // matching type key then opens the same submenu but keeps the variant instead of
                // the plain type.
                Setting(host, "LISNType").Value = LISNType.ESH2_Z5_BiconicalEMC54704;
                Assert.Equal("== ESH2-Z5 ==", host.Run("!ESH2-Z5")[0]);
                Assert.Equal(LISNType.ESH2_Z5_BiconicalEMC54704, Setting(host, "LISNType").Value);
            }
        }

        /// <summary>
        /// Continuous sweep is left on here, so the type keys render disabled. A press gives the
        /// running advisory and leaves the type at Off. After :ABOR the keys unlock, and the
        /// disturbance analyzer locks them again. The panel is activated again after the
        /// measurement switch, before rendering.
        /// </summary>
        [Fact]
        public void LisnKeysLockWhileTheScanOrTheAnalyzerRuns()
        {
            using (var host = Host.Start())
            {
                PanelBase.SetContext(new SoftPanelActivationInfo(typeof(LisnControlPanelInfo), new object[] { host.App }));
                Assert.Contains("  1 ENV 216 [disabled]", host.Menu.Render());
                Assert.Equal("ADVISORY Not available while the measurement is running", host.Run("!ENV 216")[0]);
                Assert.Equal(LISNType.Off, Setting(host, "LISNType").Value);
                host.Run(":ABOR");
                Assert.Contains("  1 ENV 216", host.Menu.Render());
                host.Run(":CONF:DAN");
                PanelBase.SetContext(new SoftPanelActivationInfo(typeof(LisnControlPanelInfo), new object[] { host.App }));
                Assert.Contains("  0 ESH2-Z5 [disabled]", host.Menu.Render());
            }
        }

        /// <summary>
        /// While the frequency scan's remeasure-stopped flag is false, changing the type from one
        /// LISN to another leaves phase L3 enabled. Only when the flag goes back to true are L3 and
        /// the earth setting disabled for the new type.
        /// </summary>
        [Fact]
        public void LisnTypeDependencyWaitsForTheRemeasureToStop()
        {
            using (var host = Host.Start())
            {
                var remeasStopped = host.App.GetMeasurement("FSCan").DataDictionary.SafeGet<IBooleanParameter>(NameStrings.IsRemeasStopped);
                var line = (IEnumParameter)Setting(host, "UserPortLine");
                Setting(host, "LISNType").Value = LISNType.ESH2_Z5;
                Assert.True(line.GetEnumMemberInfo(UserPortLine.PhaseL3).Enabled);
                remeasStopped.Value = false;
                Setting(host, "LISNType").Value = LISNType.ENV216;
                Assert.True(line.GetEnumMemberInfo(UserPortLine.PhaseL3).Enabled);
                remeasStopped.Value = true;
                Assert.False(line.GetEnumMemberInfo(UserPortLine.PhaseL3).Enabled);
                Assert.False(((IParameter)Setting(host, "LISNPEarth")).Enabled);
            }
        }
    }
}
