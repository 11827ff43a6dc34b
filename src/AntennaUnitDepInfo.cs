using System;

using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// For Active Antenna/TS-EMI, the antenna factor is a factor that
    /// is calculated in instrument firmware, not being applied to the trace.
    /// Instead, this factor is applied to the peak power to convert it
    /// to Antenna related unit.
    /// </summary>
    public class AntennaUnitDepInfo : DataObjDepInfo
    {
        private IBooleanParameterArray m_correctionStates;
        private IBooleanParameter m_allCorrections;
        private IEnumParameter m_antennaUnit;
        private IEnumParameter m_antennaFactorState;
        private IBooleanParameter m_corrGroupState;
        private IEnumParameter m_corrGroupAntennaUnit;

        private static string[] m_superiors =
        {
            "ApplyCorrectionsDepInfo",
            "CorrectionStateDepInfo",
            "AmpcorAntennaUnit",
            "CorrectionGroupStateDepInfo",
            "CorrectionGroupAntennaUnitDepInfo",
        };

        public AntennaUnitDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("AmpcorAntennaFactorState"), dict, m_superiors, "AntennaUnitDepInfo")
        {
            m_antennaFactorState = (IEnumParameter)_externalObj;
            m_correctionStates = dict["AmpcorState"] as IBooleanParameterArray;
            m_allCorrections = dict["AmpcorApplyCorrections"] as IBooleanParameter;
            m_antennaUnit = dict["AmpcorAntennaUnit"] as IEnumParameter;
            m_corrGroupState = dict.SafeGet<IBooleanParameter>("AmpcorGroupState");
            m_corrGroupAntennaUnit = dict.SafeGet<IEnumParameter>("AmpcorGroupAntennaUnit");
        }

        public override void Adjust()
        {
            base.Adjust();

            // we have one correction active and that correction is an Antenna Unit
            if (m_allCorrections.Value && m_correctionStates[0].Value && !m_antennaUnit.Value.Equals(AntennaUnit.None))
            {
                // A single active correction with an antenna unit takes priority over a correction
                // group.
                m_antennaFactorState.Value = m_antennaUnit.Value;
            }
            // but if it's a correction group, it's recalculate in the instrument and must be displayed...this is TS edge case
            else if (m_corrGroupState.Value && !m_corrGroupAntennaUnit.Value.Equals(AntennaUnit.None))
            {
                // Correction group antenna units are recalculated in the instrument and must still
                // be reflected in the Y-axis units.
                m_antennaFactorState.Value = m_corrGroupAntennaUnit.Value;
            }
            else
            {
                // None tells YAxisUnitsDepInfo to restore the non-antenna units.
                m_antennaFactorState.Value = AntennaUnit.None;
            }
        }
    }

}
