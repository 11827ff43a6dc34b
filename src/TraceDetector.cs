/*
 * Lists the trace detectors with their SCPI mnemonics and the names shown in the user interface.
 */
using Agilent.SA.GpsaTypes;
using Agilent.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    public enum TraceDetector
    {
        [Keysight.Ccl.Api.UI.ScpiName("POSitive"),
        Keysight.Ccl.Api.UI.GuiName("Peak")]
        Peak = 0,
        [Keysight.Ccl.Api.UI.ScpiName("AVERage"),
        Keysight.Ccl.Api.UI.GuiName("Average")]
        Average = 1,
        /// <summary>
        /// Pit is the negative-peak detector: its SCPI mnemonic is NEGative and the GUI calls it
        /// Negative Peak.
        /// </summary>
        [Keysight.Ccl.Api.UI.ScpiName("NEGative"),
        Keysight.Ccl.Api.UI.GuiName("Negative Peak")]
        Pit = 2,
        [Keysight.Ccl.Api.UI.ScpiName("QPEak"),
        Keysight.Ccl.Api.UI.GuiName("Quasi Peak")]
        QuasiPeak = 3,
        [Keysight.Ccl.Api.UI.ScpiName("EAVerage"),
        Keysight.Ccl.Api.UI.GuiName("EMI Average")]
        EmiAverage = 4,
        [Keysight.Ccl.Api.UI.ScpiName("RAVerage"),
        Keysight.Ccl.Api.UI.GuiName("RMS Average")]
        RmsAverage = 5,
    };

}
