/*
 * Checks what a new session holds, which measurements exist under the platform settings given at
 * start, and how the model-specific identity reply follows the maximum frequency.
 */
using System.Linq;
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class StartAndIdnTests
    {
        [Fact]
        public void ModeStartsWithFrequencyScanAndTheOtherMeasurements()
        {
            using (var host = Host.Start())
            {
                Assert.Equal("FSCan", host.Answer(":CONF?"));
                Assert.NotNull(host.App.GetMeasurement("SCHart"));
                Assert.NotNull(host.App.GetMeasurement("DANalyzer"));
            }
        }

        /// <summary>
        /// With ApdAvailable false, neither APD nor the monitor exists. With only TdscFpga false,
        /// APD exists but the monitor still doesn't, and --meas picks the starting measurement.
        /// </summary>
        [Fact]
        public void ApdAndMonitorNeedTheirPlatformSettings()
        {
            using (var host = Host.Start("--set", "ApdAvailable=false"))
            {
                Assert.Null(host.App.GetMeasurement("APD"));
                Assert.Null(host.App.GetMeasurement("MONitor"));
            }
            using (var host = Host.Start("--set", "TdscFpga=false", "--meas", "SCHart"))
            {
                Assert.NotNull(host.App.GetMeasurement("APD"));
                Assert.Null(host.App.GetMeasurement("MONitor"));
                Assert.Equal("SCHart", host.Answer(":CONF?"));
            }
        }

        /// <summary>
        /// The model number in the identity reply follows FreqMax: 44e9 gives 40 and 27e9 gives 26.
        /// With the model set to OFF, the reply is the host's own identity.
        /// </summary>
        [Theory]
        [InlineData("44e9", "Rohde&Schwarz,ESU-40,000000/000,99.99")]
        [InlineData("27e9", "Rohde&Schwarz,ESU-26,000000/000,99.99")]
        public void EsuIdentityFollowsFreqMax(string freqMax, string identity)
        {
            using (var host = Host.Start("--set", "FreqMax=" + freqMax))
            {
                host.Run(":DIAG:IDN:MOD ESU");
                Assert.Equal(identity, host.Answer("*IDN?"));
                host.Run(":DIAG:IDN:MOD OFF");
                Assert.Equal("Stand-in Instruments,EMI Receiver Host,000001,1.0", host.Answer("*IDN?"));
            }
        }
    }
}
