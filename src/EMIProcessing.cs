/*
 * Defines the amplitude units and bar-graph detectors used by SCPI commands, each member tagged
 * with the SCPI mnemonic that stands for it. The numeric values are set explicitly, so reordering
 * the members does not change their codes.
 */
using Agilent.SA.Application.AntennaUnitCorrections;
using Agilent.SA.Application.NetworkFunctions;
using Agilent.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.Instrument.Shared.AmlUtilities;
using MeasCore.Analysis.Util.Shared;


namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Amplitude units; values 6 to 10 are per-MHz forms of five of the six base units, and dBm has
    /// no per-MHz form.
    /// </summary>
    public enum ESUBwccAmplitudeUnit
    {
        [Keysight.Ccl.Api.UI.ScpiName("DBUV")]
        DecibelMicrovolt = 0,
        [Keysight.Ccl.Api.UI.ScpiName("DBM")]
        DecibelMilliWatt = 1,
        [Keysight.Ccl.Api.UI.ScpiName("DBUA")]
        DecibelMicroampere = 2,
        [Keysight.Ccl.Api.UI.ScpiName("DBPT")]
        DecibelPicotesla = 3,
        [Keysight.Ccl.Api.UI.ScpiName("DBMV")]
        DecibelMillivolt = 4,
        [Keysight.Ccl.Api.UI.ScpiName("DBPW")]
        DecibelPicowatt = 5,
        [Keysight.Ccl.Api.UI.ScpiName("DBUV_MHZ")]
        DecibelMicrovoltPerMHz = 6,
        [Keysight.Ccl.Api.UI.ScpiName("DBUA_MHZ")]
        DecibelMicroamperePerMHz = 7,
        [Keysight.Ccl.Api.UI.ScpiName("DBPW_MHZ")]
        DecibelPicowattPerMHz = 8,
        [Keysight.Ccl.Api.UI.ScpiName("DBPT_MHZ")]
        DecibelPicoteslaPerMHz = 9,
        [Keysight.Ccl.Api.UI.ScpiName("DBMV_MHZ")]
        DecibelMillivoltPerMHz = 10,
    };

    /// <summary>
    /// Detector choices for setting a bar graph; value 7 switches the detector off.
    /// </summary>
    public enum ESUBwccBarGraphDetector
    {
        /// <summary>
        /// In mixed-case mnemonics such as POSitive, the uppercase letters form the short form that
        /// SCPI accepts.
        /// </summary>
        [Keysight.Ccl.Api.UI.ScpiName("POSitive")]
        Positive = 0,
        [Keysight.Ccl.Api.UI.ScpiName("NEGative")]
        Negative = 1,
        [Keysight.Ccl.Api.UI.ScpiName("RMS")]
        RMS = 2,
        [Keysight.Ccl.Api.UI.ScpiName("AVERage")]
        Average = 3,
        [Keysight.Ccl.Api.UI.ScpiName("QPEak")]
        QuasiPeak = 4,
        [Keysight.Ccl.Api.UI.ScpiName("CAVerage")]
        CisprAverage = 5,
        [Keysight.Ccl.Api.UI.ScpiName("CRMS")]
        CisprRMS = 6,
        [Keysight.Ccl.Api.UI.ScpiName("OFF")]
        Off = 7,
    }    

    /// <summary>
    /// Detector values a query can report; it matches the setting enum for values 0 to 6, but 7
    /// reports a sample detector rather than Off.
    /// </summary>
    public enum ESUBwccBarGraphDetectorQuery
    {
        [Keysight.Ccl.Api.UI.ScpiName("POSitive")]
        Positive = 0,
        [Keysight.Ccl.Api.UI.ScpiName("NEGative")]
        Negative = 1,
        [Keysight.Ccl.Api.UI.ScpiName("RMS")]
        RMS = 2,
        [Keysight.Ccl.Api.UI.ScpiName("AVERage")]
        Average = 3,
        [Keysight.Ccl.Api.UI.ScpiName("QPEak")]
        QuasiPeak = 4,
        [Keysight.Ccl.Api.UI.ScpiName("CAVerage")]
        CisprAverage = 5,
        [Keysight.Ccl.Api.UI.ScpiName("CRMS")]
        CisprRMS = 6,        
        [Keysight.Ccl.Api.UI.ScpiName("SAMPle")]
        Sample = 7,
    }
	
}
