/*
 * Checks that a started host shows the frequency scan view and that a configure command swaps in
 * the matching visible, active view, sets its three help contexts and trace annotation support,
 * which reverts to off on returning to the frequency scan. A host launched with a measurement
 * argument must show that view with annotation on.
 */
using Agilent.SA.Measurements.DisturbanceAnalyzer;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Measurements.StripChart;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// Each row lists the configure suffix, expected view type, annotation state, then single,
        /// continuous and restart help contexts.
        /// </summary>
        [Theory]
        [InlineData("SCH", typeof(StripChartViewContainer), KeyState.Permanent_ON, 1001, 1002, 1003)]
        [InlineData("DAN", typeof(DanViewContainer), KeyState.Permanent_ON, 47087, 47006, 1003)]
        [InlineData("MON", typeof(Measurements.IFMonitorSpectrum.MonitorSpectrumViewContainer), KeyState.Permanent_OFF, 1001, 1002, 1003)]
        public void ViewShowsTheCurrentMeasurementWithItsAnnotationAndHelp(string conf, System.Type view, KeyState annotation, int single, int cont, int restart)
        {
            using (var host = Host.Start())
            {
                Assert.IsType<FreqScanViewContainer>(host.View.CurrentView);
                // Baseline contexts, so a later match proves the configure command changed them.
                Assert.Equal(new[] { 33028, 33039, 33040 }, new[] { host.View.SingleHelpContext, host.View.ContinuousHelpContext, host.View.RestartHelpContext });
                host.Run(":CONF:" + conf);
                Assert.IsType(view, host.View.CurrentView);
                Assert.True(host.View.CurrentView.Visible);
                Assert.Same(host.View.CurrentView, host.View.ActiveMeasurementView);
                Assert.Equal(annotation, ((IDataObject)host.App.DataDictionary["TraceAnnotSupport"]).Value);
                Assert.Equal(new[] { single, cont, restart }, new[] { host.View.SingleHelpContext, host.View.ContinuousHelpContext, host.View.RestartHelpContext });
                // Reconfiguring the frequency scan checks the annotation state is reset.
                host.Run(":CONF:FSC");
                Assert.Equal(KeyState.Permanent_OFF, ((IDataObject)host.App.DataDictionary["TraceAnnotSupport"]).Value);
            }
        }

        [Fact]
        public void FirstMeasurementShownTakesItsAnnotation()
        {
            using (var host = Host.Start("--meas", "SCHart"))
            {
                Assert.IsType<StripChartViewContainer>(host.View.CurrentView);
                Assert.Equal(KeyState.Permanent_ON, ((IDataObject)host.App.DataDictionary["TraceAnnotSupport"]).Value);
            }
        }
    }
}
