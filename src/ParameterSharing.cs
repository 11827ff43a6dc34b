/*
 * Builds the table of parameters that a measurement shares with the rest of the receiver
 * application. Each string key maps to a SharingInfo that holds a SCPI path and, for some keys, a
 * list of names. The constructor keeps the caller's Hashtable and the application, cast to
 * EMIReceiverApp. AddCommonParams then fills that same table in place, adds the backplane trigger
 * entries through BackplaneTriggerParamSharing, and last hands the finished table and the
 * application to StateSharing.Configure. Construct first, then call AddCommonParams once per
 * table, because a second call would add the same keys again.
 */
#region --Using directives--

using System;
using System.Collections;

using Keysight.SA.Data;
using Agilent.SA.Utils;
using Agilent.SA.Application;
using Agilent.SA.Measurements;

#endregion


namespace Agilent.SA.EMIReceiver
{
    /// <summary>  
    /// Container class for a collection of shared variables for a measurement.
    /// 
    /// Each shared state that can be set to a value as it is shared, such as Center Frequency,
    /// needs an entry in this table.
    /// 
    /// The string key is any unique string, but as good practice, use the name of the parameter
    /// used by your measurement. The SharingInfo holds the scpi path of the parameter.
    /// </summary>

    public class ParameterSharing
    {
        /// <summary>
        /// Creates the sharing helper for the given application and sharing table.
        /// </summary>
        public ParameterSharing(IApplication theApp, Hashtable sharingTable)
        {
            // The cast is explicit, so any IApplication that is not an EMIReceiverApp throws
            // InvalidCastException here, before the object is built. A null theApp passes through
            // the cast and is stored as null.
            m_application = (EMIReceiverApp)theApp;
            // Only the reference is stored, not a copy, so every Add in AddCommonParams writes
            // into the caller's Hashtable. The caller sees the new entries as soon as
            // AddCommonParams returns.
            m_sharingTable = sharingTable;
        }

        /// <summary>
        /// Method to populate the hashtable with sharing info for all common parameters.
        /// </summary>
        public void AddCommonParams()
        {
            // Hashtable.Add throws ArgumentException when the key is already present, so the table
            // must not already hold any key used in this method. If that throw happens, the
            // entries added before it stay in the table and StateSharing.Configure at the end is
            // never reached.
            m_sharingTable.Add("Center Frequency UI", new SharingInfo("[:SENSe]:FREQuency:CENTer",
                                                                      new System.Collections.Generic.List<string>() { "DANalyzer" }));
            // Center frequency has two separate keys. This one has an empty path, while "Center
            // Frequency UI" above carries the SCPI path; both pass the same one-name list.
            m_sharingTable.Add("Center Frequency",    new SharingInfo("", new System.Collections.Generic.List<string>() { "DANalyzer"}));            
            // Entries built with a single argument pass only a path to SharingInfo. The
            // two-argument form, with a list of names, is used only on the keys that show it.
            m_sharingTable.Add("Center Frequency Step", new SharingInfo("[:SENSe]:FREQuency:CENTer:STEP[:INCRement]"));
            m_sharingTable.Add("Center Frequency Step State", new SharingInfo("[:SENSe]:FREQuency:CENTer:STEP:AUTO"));
            // Frequency Offset passes the same one-name list as the center frequency keys, unlike
            // the step keys just above it.
            m_sharingTable.Add("Frequency Offset", new SharingInfo("[:SENSe]:FREQuency:OFFSet", new System.Collections.Generic.List<string>() { "DANalyzer" }));

            /*
                * Video Trigger Shared States
                */
            m_sharingTable.Add("Video Trigger Level", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:LEVel"));
            // Each trigger delay is shared as two entries: the delay value and a separate :STATe
            // key for its on/off setting. The line trigger group below has slope and delay keys
            // but no level key.
            m_sharingTable.Add("Video Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:SLOPe"));
            m_sharingTable.Add("Video Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:DELay"));
            m_sharingTable.Add("Video Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:VIDeo:DELay:STATe"));

            /*
            * LINE Trigger Shared States
            */
            m_sharingTable.Add("Line Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:LINE:SLOPe"));
            m_sharingTable.Add("Line Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:LINE:DELay"));
            m_sharingTable.Add("Line Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:LINE:DELay:STATe"));

            /*
             * External Trigger Shared States
             */
            m_sharingTable.Add("External Array Trigger Level", new SharingInfo(ScpiStrings.TrigSeqExtLev));
            // The external trigger paths come from ScpiStrings constants rather than literals.
            // Their text is defined there, so a change there reaches these keys without any edit
            // here.
            m_sharingTable.Add("External Array Trigger Slope", new SharingInfo(ScpiStrings.TrigSeqExtSlop));
            m_sharingTable.Add("External Array Trigger Delay", new SharingInfo(ScpiStrings.TrigSeqExtDel));
            m_sharingTable.Add("External Array Trigger Delay State", new SharingInfo(ScpiStrings.TrigSeqExtDelStat));
            m_sharingTable.Add("External Array Trigger Zero Span Delay Comp", new SharingInfo(ScpiStrings.TrigSeqExtDelComp));

            /*
             * 
             *  RFBurst stuff
             */
            m_sharingTable.Add("RFBurst Trigger Level Abs", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:ABSolute"));
            // The RF burst level is split into three keys, absolute, relative and a type key, each
            // with its own path.
            m_sharingTable.Add("RFBurst Trigger Level Type", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:TYPE"));
            m_sharingTable.Add("RFBurst Trigger Level Rel", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:LEVel:RELative"));
            m_sharingTable.Add("RFBurst Trigger Slope", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:SLOPe"));
            m_sharingTable.Add("RFBurst Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay"));
            m_sharingTable.Add("RFBurst Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay:STATe"));
            m_sharingTable.Add("RFBurst Trigger Zero Span Delay Comp", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:DELay:COMPensation"));

            /*
             *  Periodic Timer
             */
            m_sharingTable.Add("Periodic Timer Period", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PERiod"));
            // The RUI and MUI offset keys map to different commands, :ADJust and :OFFSet, so they
            // are separate entries and not aliases of one another.
            m_sharingTable.Add("Periodic Timer Offset RUI", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:ADJust"));
            m_sharingTable.Add("Periodic Timer Offset MUI", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:OFFSet"));
            m_sharingTable.Add("Periodic Timer Reset Offset Display", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:OFFSet:DISPlay:RESet"));

            // The sync source and the holdoff pair below belong to the FRAMe subtree, like the
            // other periodic timer keys.
            m_sharingTable.Add("Periodic Timer Sync Source", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:SYNC"));

            m_sharingTable.Add("GateFrameSyncHoldoff", new SharingInfo("TRIGger[:SEQuence]:FRAMe:SYNC:HOLDoff"));
            m_sharingTable.Add("GateFrameSyncHoldoffState", new SharingInfo("TRIGger[:SEQuence]:FRAMe:SYNC:HOLDoff:STATe"));

            // The periodic timer delay follows the same value-plus-:STATe pairing as the other
            // trigger delays.
            m_sharingTable.Add("Periodic Timer Trigger Delay", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:DELay"));
            m_sharingTable.Add("Periodic Timer Trigger Delay State", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:DELay:STATe"));

            /*  Atrigger shared states
                */
            m_sharingTable.Add("Automatic Trigger Time", new SharingInfo("TRIGger[:SEQuence]:ATRigger"));
            // Automatic trigger time and trigger holdoff are each shared as a value key plus a
            // State key.
            m_sharingTable.Add("Automatic Trigger Time State", new SharingInfo(":TRIGger[:SEQuence]:ATRigger:STATe"));

            m_sharingTable.Add("Trigger Holdoff", new SharingInfo("TRIGger[:SEQuence]:HOLDoff"));
            m_sharingTable.Add("Trigger Holdoff State", new SharingInfo(":TRIGger[:SEQuence]:HOLDoff:STATe"));

            /*
                *  RF Burst Trigger Shared States
                */

            m_sharingTable.Add("RFBurst Trigger Bandwidth", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:PATH"));
            // Each bandwidth key for the RF burst trigger and the periodic timer (FRAMe) trigger
            // has an :AUTO partner, shared as its own entry.
            m_sharingTable.Add("RFBurst Trigger Bandwidth Auto", new SharingInfo(":TRIGger[:SEQuence]:RFBurst:PATH:AUTO"));

            m_sharingTable.Add("Period Timer RfBurst Trigger Bandwidth", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PATH"));
            m_sharingTable.Add("Period Timer RfBurst Trigger Bandwidth Auto", new SharingInfo(":TRIGger[:SEQuence]:FRAMe:PATH:AUTO"));

            /* Backplane Shared States
                */
            BackplaneTriggerParamSharing.AddSharingInfo(m_sharingTable);

            /*
             * RF Input Related/Attenuator parameters
             * We now have to toss in N/A checking for all instruments
             */
            m_sharingTable.Add("Mechanical Atten", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAtt : String.Empty));
            // IoUtils.AttenIsAvailable is read at each Add, at the moment AddCommonParams runs.
            // When it is false the key is still added, with String.Empty in place of the path, so
            // the set of keys stays the same and only the paths differ. For example, with the flag
            // false, "Mechanical Atten Auto" maps to String.Empty instead of
            // ScpiStrings.SensPowRfAttAuto.
            m_sharingTable.Add("Mechanical Atten Auto", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAttAuto : String.Empty));
            m_sharingTable.Add("Mechanical Atten Step Size", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfAttStep : String.Empty));
            m_sharingTable.Add("Electrical Atten", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfEatt : String.Empty));
            // Each attenuator key in this block, from "Mechanical Atten" through "Electrical Atten
            // State", is gated on the same flag, so the block switches between real paths and
            // String.Empty as a unit.
            m_sharingTable.Add("Electrical Atten State", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfEattStat : String.Empty));

            // Pre-Adjust Atten is not gated by AttenIsAvailable, so it always gets its ScpiStrings
            // path, unlike its neighbours.
            m_sharingTable.Add("Pre-Adjust Atten", new SharingInfo(ScpiStrings.SensPowRfRangOptAtt));
            m_sharingTable.Add("RF Input Range", new SharingInfo(IoUtils.AttenIsAvailable ? ScpiStrings.SensPowRfRangAuto : String.Empty));
            // Max Mixer Level is also ungated and always carries ScpiStrings.SensPowRfMixRangUpp.
            m_sharingTable.Add("Max Mixer Level", new SharingInfo(ScpiStrings.SensPowRfMixRangUpp));
            // The preamp state key and the preamp band key below take the one-name list, like the
            // center frequency keys.
            m_sharingTable.Add("Internal Preamp", new SharingInfo(ScpiStrings.SensPowRfGainStat,
                                                                            new System.Collections.Generic.List<string>() { "DANalyzer" }));
            m_sharingTable.Add("Internal Preamp Band", new SharingInfo(ScpiStrings.SensPowRfGainBand,
                                                                      new System.Collections.Generic.List<string>() { "DANalyzer" }));
            m_sharingTable.Add("Preselector Adjust", new SharingInfo("[:SENSe]:POWer[:RF]:PADJust"));
            m_sharingTable.Add("Preselector Center", new SharingInfo("[:SENSe]:POWer[:RF]:PCENter"));
            m_sharingTable.Add("IsBandZero", new SharingInfo(""));
            // RangeInDbm and Mixer Level Offset are gated on a different flag,
            // IoUtils.RFInputPowerRangingAvailable, and fall back to String.Empty in the same way
            // when it is false.
            m_sharingTable.Add("RangeInDbm", new SharingInfo(IoUtils.RFInputPowerRangingAvailable ? ScpiStrings.SensPowRfRange : String.Empty));
            m_sharingTable.Add("Mixer Level Offset", new SharingInfo(IoUtils.RFInputPowerRangingAvailable ? ScpiStrings.SensPowRfRangeMixOffset : String.Empty));


            /* Sweep and BW related
            */
            m_sharingTable.Add("Resolution Band Width", new SharingInfo("[:SENSe]:BANDwidth[:RESolution]"));
            // RbwMode carries the :AUTO path of the resolution bandwidth key above. Gaussian3dBRbw
            // is registered with an empty path.
            m_sharingTable.Add("RbwMode", new SharingInfo("[:SENSe]:BANDwidth[:RESolution]:AUTO"));
            m_sharingTable.Add("Gaussian3dBRbw", new SharingInfo(""));

            /* Gate
             *  
             */
            m_sharingTable.Add("GateState", new SharingInfo("[:SENSe]:SWEep:EGATe[:STATe]"));
            // Each gate setting below has its own key under the :EGATe subtree, so setting one of
            // them does not change another entry.
            m_sharingTable.Add("GateView", new SharingInfo("[:SENSe]:SWEep:EGATe:VIEW"));
            m_sharingTable.Add("GateDelay", new SharingInfo("[:SENSe]:SWEep:EGATe:DELay"));
            m_sharingTable.Add("GateLength", new SharingInfo("[:SENSe]:SWEep:EGATe:LENGth"));
            m_sharingTable.Add("GateMethod", new SharingInfo("[:SENSe]:SWEep:EGATe:METHod"));
            m_sharingTable.Add("GateSource", new SharingInfo("[:SENSe]:SWEep:EGATe:SOURce"));
            m_sharingTable.Add("GateControl", new SharingInfo("[:SENSe]:SWEep:EGATe:CONTrol"));
            m_sharingTable.Add("GatePolarity", new SharingInfo("[:SENSe]:SWEep:EGATe:POLarity"));
            m_sharingTable.Add("GateViewSweepTime", new SharingInfo("[:SENSe]:SWEep<>:EGATe:TIME"));
            m_sharingTable.Add("GateMinFast", new SharingInfo("[:SENSe]:SWEep<>:EGATe:MINFast"));
            m_sharingTable.Add("GateHoldoff", new SharingInfo("[:SENSe]:SWEep<>:EGATe:HOLDoff"));
            m_sharingTable.Add("GateHoldoffAuto", new SharingInfo("[:SENSe]:SWEep<>:EGATe:HOLDoff:AUTO"));

            /* Limit, unit, interpolation, etc. */
            int relativeIndex = 6;
            // Most entries from here on pass the three-name list {"SCHart", "DANalyzer", "APD"}.
            // Keys with an empty path, such as SelectedLimit, still get the list.
            m_sharingTable.Add("SelectedLimit", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            // relativeIndex is spliced into each limit-line path by string concatenation. With 6,
            // this entry becomes ":CALCulate:LLINe<6>:DISPlay", so changing that one variable
            // moves every limit key built with it.
            m_sharingTable.Add("LimitDisplay", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:DISPlay",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitTrace", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:TRACe",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitControlInterpolate", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:CONTrol:INTerpolate:TYPE",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitAmplitudeInterpolate", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:AMPLitude:INTerpolate:TYPE",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            // The two relative-mode keys differ only in the axis node of their paths: FREQuency
            // here and AMPLitude in LimitRelToCF's partner below.
            m_sharingTable.Add("LimitRelToCF", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:FREQuency:CMODe:RELative",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitRelToRL", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:AMPLitude:CMODe:RELative",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitDescription", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitComment", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitMarginVal", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:MARGin",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitMarginState", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:MARGin:STATe",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitXOffset", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:OFFSet:X",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitYOffset", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:OFFSet:Y",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitTest", new SharingInfo(":CALCulate:LLINe<>:TEST",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitX", new SharingInfo(":CALCulate:LLINe<" + relativeIndex.ToString() + ">:CONTrol[:DATA]",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            // LimitXStored through IsLimitUpperInPerMHz are registered with empty paths. Each one
            // still gets its own key and the three-name list.
            m_sharingTable.Add("LimitXStored", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitAbsAmpls", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitUpper", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("LimitUpperStored", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("IsLimitUpperInPerMHz", new SharingInfo("", new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));

            /* MAM */
            int detectorIndex = 3;
            // The MAM window keys use plain literal paths with no index spliced in.
            m_sharingTable.Add("MAMWindow", new SharingInfo("DISPlay:VIEW:WINDow:MACF[:STATe]",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("MAMPosition", new SharingInfo("DISPlay:VIEW:WINDow:MACF:POSition",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            // detectorIndex is used the same way as relativeIndex. With 3, this key's path becomes
            // "[:SENSe]:FINal:DETector<3>:LDELta" and the dwell key's path becomes
            // "[:SENSe]:FINal:DETector<3>:DWELl".
            m_sharingTable.Add("MAM Limit For Delta", new SharingInfo("[:SENSe]:FINal:DETector<" + detectorIndex.ToString() + ">:LDELta",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            m_sharingTable.Add("MAMDetDwell", new SharingInfo("[:SENSe]:FINal:DETector<" + detectorIndex.ToString() + ">:DWELl",
                new System.Collections.Generic.List<string>() { "SCHart", "DANalyzer", "APD" }));
            // The two import-directory keys pass no list of names, unlike the keys around them.
            m_sharingTable.Add("Emi Import Amptd Corr Def Directory", new SharingInfo(":MMEMory:LOAD:CORRection:DDIRectory"));
            m_sharingTable.Add("Emi Import Limit Def Directory", new SharingInfo(":MMEMory:LOAD:LIMit:DDIRectory"));
           
            /*
             * view start stop states
             */
            m_sharingTable.Add("Start Frequency", new SharingInfo("[:SENSe]:FREQuency:STARt",
                new System.Collections.Generic.List<string> { "SCHart", "DANalyzer", "APD" }));
            // Start Frequency and Stop Frequency are separate keys with their own paths, both with
            // the three-name list.
            m_sharingTable.Add("Stop Frequency", new SharingInfo("[:SENSe]:FREQuency:STOP", 
                new System.Collections.Generic.List<string> { "SCHart", "DANalyzer", "APD" }));
            /*
            * X Scale Type 
             * for graph and rbw dialog box
            */
            m_sharingTable.Add(EMINameStrings.ScaleType, new SharingInfo("DISPlay:VIEW:WINDow:TRACe<>:X:SPACing", 
                new System.Collections.Generic.List<string> { "SCHart", "DANalyzer", "APD" }));
            /* Ampl Scale States */
            m_sharingTable.Add("ReferenceLevel", new SharingInfo("DISPlay:FSCan:VIEW:WINDow:TRACe:Y:[SCALe]:RLEVel", 
                new System.Collections.Generic.List<string> { "SCHart", "DANalyzer", "APD" }));
            // ReferenceLevel and YScalePerDiv share one path prefix and differ only in the last
            // node, RLEVel versus PDIVision. These are the last entries, and
            // StateSharing.Configure runs only after them, so it receives the table with every key
            // from this method and from BackplaneTriggerParamSharing.AddSharingInfo already in
            // place.
            m_sharingTable.Add("YScalePerDiv", new SharingInfo("DISPlay:FSCan:VIEW:WINDow:TRACe:Y:[SCALe]:PDIVision", 
                new System.Collections.Generic.List<string> { "SCHart", "DANalyzer", "APD" }));

            /*
             * Make sure all the states are properly registered with the StateSharing class
             */
            StateSharing.Configure(m_application, m_sharingTable);
        }

        #region --State Variables--

        /// <summary>
        /// The sharing table
        /// </summary>
        private Hashtable m_sharingTable;

        /// <summary>
        /// Typed as EMIReceiverApp rather than IApplication because the constructor's cast sets it.
        /// It is passed, together with the table, to StateSharing.Configure at the end of
        /// AddCommonParams.
        /// </summary>
        private EMIReceiverApp m_application;

        #endregion

    }

}
