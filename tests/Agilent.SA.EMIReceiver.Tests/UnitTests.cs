/*
 * Checks the Y axis power unit through its remote commands. :UNIT:POW and :CALC:UNIT:POW set one
 * shared unit, and APD has a command of its own. The per-MHz switch gives a _MHZ form only for
 * units that have one. The disturbance analyzer and an active antenna correction limit which units
 * can be chosen, and a refusal comes back as a single -221 error line.
 */
using Xunit;

namespace Agilent.SA.EMIReceiver.Tests
{
    public class UnitTests
    {
        [Fact]
        public void PowerUnitsAreSetAndQueried()
        {
            using (var host = Host.Start())
            {
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
                host.Run(":UNIT:POW DBM");
                Assert.Equal("DBM", host.Answer(":UNIT:POW?"));
                host.Run(":CALC:UNIT:POW DBMV");
                Assert.Equal("DBMV", host.Answer(":CALC:UNIT:POW?"));
                host.Run(":UNIT:APD:POW DBPW");
                Assert.Equal("DBPW", host.Answer(":UNIT:APD:POW?"));
                host.Run(":CALC:UNIT:POW DBUV");
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
            }
        }

        /// <summary>
        /// The per-MHz switch turns DBUV into DBUV_MHZ. After DBM is chosen, the switch is accepted
        /// with no output and the unit stays DBM.
        /// </summary>
        [Fact]
        public void PerMHzStateSwitchesToThePerMHzForm()
        {
            using (var host = Host.Start())
            {
                host.Run(":UNIT:POW:PMHZ ON");
                Assert.Equal("DBUV_MHZ", host.Answer(":UNIT:POW?"));
                host.Run(":UNIT:POW:PMHZ OFF");
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
                host.Run(":UNIT:POW DBM");
                Assert.Empty(host.Run(":UNIT:POW:PMHZ ON"));
                Assert.Equal("DBM", host.Answer(":UNIT:POW?"));
            }
        }

        /// <summary>
        /// Choosing a per-MHz unit directly is refused, yet the per-MHz state is switched on, so
        /// the unit reads DBUV_MHZ rather than plain DBUV.
        /// </summary>
        [Fact]
        public void APerMHzUnitChosenDirectlyIsRefusedButItsStateStillApplies()
        {
            using (var host = Host.Start())
            {
                Assert.Equal(new[] { "ERROR -221,\"Unit not available with the current Y axis settings\"" }, host.Run(":UNIT:POW DBPT_MHZ"));
                Assert.Equal("1", host.Answer(":UNIT:POW:PMHZ?"));
                Assert.Equal("DBUV_MHZ", host.Answer(":UNIT:POW?"));
            }
        }

        /// <summary>
        /// The analyzer holds DBUV. Other units are refused through either command, DBUV itself is
        /// accepted without output, and the scan still reads DBUV afterwards.
        /// </summary>
        [Fact]
        public void DisturbanceAnalyzerKeepsDbuv()
        {
            using (var host = Host.Start("--meas", "DANalyzer"))
            {
                Assert.Equal(new[] { "ERROR -221,\"The Y axis unit cannot be changed in this measurement\"" }, host.Run(":UNIT:POW DBM"));
                Assert.Equal(new[] { "ERROR -221,\"The Y axis unit cannot be changed in this measurement\"" }, host.Run(":CALC:UNIT:POW DBUA"));
                Assert.Empty(host.Run(":UNIT:POW DBUV"));
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
                host.Run(":CONF:FSC");
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
            }
        }

        /// <summary>
        /// Antenna unit E with correction set 1 on switches the unit to DBUA, and only DBUA and its
        /// per-MHz form are then accepted. After DBM is refused, the query reads DBUA without the
        /// suffix. Turning the correction off gives DBUV, and so does *RST.
        /// </summary>
        [Fact]
        public void AntennaUnitEAnswersMicroampereAndKeepsOtherUnitsAway()
        {
            using (var host = Host.Start())
            {
                host.Run(":CORR:CSET:ANT E");
                host.Run(":CORR:CSET1 ON");
                Assert.Equal("DBUA", host.Answer(":UNIT:POW?"));
                Assert.Empty(host.Run(":UNIT:POW DBUA"));
                host.Run(":UNIT:POW:PMHZ ON");
                Assert.Equal("DBUA_MHZ", host.Answer(":UNIT:POW?"));
                Assert.Equal(new[] { "ERROR -221,\"Only the unit of the active antenna correction is available\"" }, host.Run(":UNIT:POW DBM"));
                Assert.Equal("DBUA", host.Answer(":UNIT:POW?"));
                host.Run(":CORR:CSET1 OFF");
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
                host.Run("*RST");
                Assert.Equal("DBUV", host.Answer(":UNIT:POW?"));
            }
        }
    }
}
