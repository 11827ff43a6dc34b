/*
 * Keeps the Y axis unit parameter consistent with the antenna factor state and the per-MHz switch.
 * When an antenna unit is active, Adjust maps it to the matching amplitude unit, makes that the
 * default and current unit, and disables the other units. Otherwise it restores the last
 * non-antenna unit saved in LogYAxisUnits and toggles the units that have no per-MHz form.
 * FirstChange converts the user's choice to or from its per-MHz form and saves non-antenna
 * choices, which Adjust can later restore. Enabled flags and disabled messages are set per enum
 * member of the Y axis unit parameter.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.ModeWindow;
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    public class YAxisUnitsDepInfo : DataObjDepInfo
    {
        private IAmplitudeUnitParameter _yaxisUnit;
        private IAmplitudeUnitParameter _prevYaxisUnit;
        private IEnumParameter _antennaFactorState;
        private IBooleanParameter _perMHzState;
        private ISAResourceManager m_resources;
        private string _onlyAntennaUnitMsg;
        private string _noAntennaUnitMsg;
        private string _relativeUnitUnavailable;

        /// <summary>
        /// Names of the dependencies this one follows: the antenna unit, the preset event and the
        /// per-MHz switch.
        /// </summary>
        private static string[] m_sups = {
            typeof(AntennaUnitDepInfo).Name,
            typeof(PresetEventDepInfo).Name,
            "PerMHzState"
        };

        public YAxisUnitsDepInfo(IDataDictionary info)
            : base((IParameter)info["Y Axis Unit"], info, m_sups, "YAxisUnitsDepInfo")
        {
            _yaxisUnit = (IAmplitudeUnitParameter)_externalObj;
            _antennaFactorState = info.SafeGet<IEnumParameter>("AmpcorAntennaFactorState");

            ISAResourceManagerFactory rmfact = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            m_resources = rmfact.GetResourceManager("EMIReceiver");

            _prevYaxisUnit = info.SafeGet<IAmplitudeUnitParameter>("LogYAxisUnits");
            _perMHzState = info.SafeGet<IBooleanParameter>("PerMHzState");

            _onlyAntennaUnitMsg = m_resources.GetMessage("EMIReceiver.ActiveAntennaUnitOnly");
            _noAntennaUnitMsg = m_resources.GetMessage("EMIReceiver.YUnitsEmiUnavailable");
            _relativeUnitUnavailable = ApplicationResourceHelper.GetMessage(CommonResources.Shared_ModeWindow_RelativeUnitUnavailable);
        }

        public override void FirstChange()
        {
            // The chosen unit is forced to match the per-MHz switch; with the switch on, a plain
            // unit is replaced by its per-MHz form.
            _yaxisUnit.Value = _perMHzState.Value
                ? PerMHzUtilities.GetPerMHzUnit(_yaxisUnit.Value)
                : PerMHzUtilities.GetNonPerMHzUnit(_yaxisUnit.Value);

            // Only non-antenna units are saved, so RestoreYAxisUnit returns to the user's last
            // ordinary unit.
            if (!EmiUtilities.IsAntennaUnit(_yaxisUnit))
            {
                _prevYaxisUnit.Value = _yaxisUnit.Value;
            }

            _perMHzState.Enabled = PerMHzUtilities.IsPerMHzCompatible(_yaxisUnit.Value);
        }

        public override void Adjust()
        {
            base.Adjust();

            if (Instigator == null)
            {
                _perMHzState.Enabled = PerMHzUtilities.IsPerMHzCompatible(_yaxisUnit.Value);
            }

            // Runs before the antenna check, so on every path each antenna unit other than the
            // current default is disabled with the no-antenna message; the antenna branch repeats
            // this with its own message.
            DisableAntennaUnitExceptDefault(_noAntennaUnitMsg);

            // The saved unit is kept in the same per-MHz form as the switch, so restoring it later
            // yields a matching unit.
            _prevYaxisUnit.Value = _perMHzState.Value
            ? PerMHzUtilities.GetPerMHzUnit(_prevYaxisUnit.Value)
            : PerMHzUtilities.GetNonPerMHzUnit(_prevYaxisUnit.Value);

            AntennaUnit currentKernel = (AntennaUnit)_antennaFactorState.Value;
            // An active antenna factor takes priority over the saved unit and the per-MHz handling
            // below.
            if (currentKernel != AntennaUnit.None)
            {
                AntennaAmplitudeUnit antennaUnit;
                switch (currentKernel)
                {
                    case AntennaUnit.VperM:
                        antennaUnit = AntennaAmplitudeUnit.Volt_per_Meter;
                        break;
                    case AntennaUnit.AperM:
                        antennaUnit = AntennaAmplitudeUnit.Amp_per_Meter;
                        break;
                    case AntennaUnit.dBVperM:
                        antennaUnit = AntennaAmplitudeUnit.dB_Volt_per_Meter;
                        break;
                    case AntennaUnit.dBAperM:
                        antennaUnit = AntennaAmplitudeUnit.dB_Amp_per_Meter;
                        break;
                    case AntennaUnit.Percent:
                        antennaUnit = AntennaAmplitudeUnit.Percent;
                        break;
                    // Any other antenna value falls back to dB volts per meter.
                    default:
                        antennaUnit = AntennaAmplitudeUnit.dB_Volt_per_Meter;
                        break;
                }

                SetPerMHzUnitPairEnabled(true, antennaUnit);
                // Making this unit the default lets DisableAntennaUnitExceptDefault below leave it
                // enabled. For example, VperM keeps Volt_per_Meter and its per-MHz form and
                // disables the other antenna units.
                SetDefaultUnit(antennaUnit);
                SetCurrentUnit(antennaUnit);

                // active antenna or TS-EMI
                SetAllNonAntennaUnitsEnabled(false, _onlyAntennaUnitMsg);
                DisableAntennaUnitExceptDefault(_onlyAntennaUnitMsg);
            }
            else if (EmiUtilities.IsAntennaUnit(_yaxisUnit))
            {
                // An antenna unit is still selected although the antenna factor is off, so the
                // previous ordinary unit is brought back.
                RestoreYAxisUnit();
            }
            else if (_perMHzState.Value)
            {
                _yaxisUnit.Value = PerMHzUtilities.GetPerMHzUnit(_yaxisUnit.Value);
                // Units without a per-MHz form are disabled while the switch is on.
                SetPerMHzIncompatibleUnitsEnabled(false, _relativeUnitUnavailable);
            }
            else
            {
                _yaxisUnit.Value = PerMHzUtilities.GetNonPerMHzUnit(_yaxisUnit.Value);
                SetPerMHzIncompatibleUnitsEnabled(true);
            }
        }

        /// <summary>
        /// The message is set before the flag, so it is in place when the member is disabled; a
        /// null message leaves the existing one unchanged.
        /// </summary>
        private void SetUnitEnabled(bool value, AntennaAmplitudeUnit unit, string disabledMessage = null)
        {
            if (disabledMessage != null)
            {
                _yaxisUnit.GetEnumMemberInfo(unit).DisabledErrorMessage = disabledMessage;
            }
            _yaxisUnit.GetEnumMemberInfo(unit).Enabled = value;
        }

        /// <summary>
        /// Treats a unit and its per-MHz form as one choice, so both get the same flag.
        /// </summary>
        private void SetPerMHzUnitPairEnabled(bool value, AntennaAmplitudeUnit unit, string disabledMessage = null)
        {
            SetUnitEnabled(value, unit, disabledMessage);
            SetUnitEnabled(value, PerMHzUtilities.GetPerMHzUnit(unit), disabledMessage);
        }

        private void SetDefaultUnit(AntennaAmplitudeUnit unit)
        {
            _yaxisUnit.DefaultValue = unit;
        }

        private void SetCurrentUnit(AntennaAmplitudeUnit unit)
        {
            // The given unit is taken as the plain form; with the switch on, its per-MHz form is
            // selected instead.
            _yaxisUnit.Value = _perMHzState.Value
                    ? PerMHzUtilities.GetPerMHzUnit(unit)
                    : unit;
        }

        private void RestoreYAxisUnit()
        {
            SetAllNonAntennaUnitsEnabled(true);
            // dBuV becomes the default again, which also makes every antenna unit disabled in the
            // next step.
            _yaxisUnit.DefaultValue = AntennaAmplitudeUnit.DecibelMicrovolt;
            // The saved unit already matches the per-MHz switch, because Adjust converts it before
            // this runs.
            _yaxisUnit.Value = _prevYaxisUnit.Value;

            DisableAntennaUnitExceptDefault(_noAntennaUnitMsg);

            // Restoring re-enables everything first, so the per-MHz limits have to be applied
            // again.
            if (_perMHzState.Value)
            {
                SetPerMHzIncompatibleUnitsEnabled(false, _relativeUnitUnavailable);
            }
        }

        private void SetPerMHzIncompatibleUnitsEnabled(bool value, string message = null)
        {
            // Only the incompatible list is touched; units that have a per-MHz form keep their
            // state.
            foreach (var unit in PerMHzUtilities.GetNonAntennaIncompatibleUnitList())
            {
                SetUnitEnabled(value, unit, message);
            }
        }

        private void SetAllNonAntennaUnitsEnabled(bool value, string message = null)
        {
            foreach (var unit in PerMHzUtilities.GetNonAntennaIncompatibleUnitList())
            {
                SetUnitEnabled(value, unit, message);
            }

            // Units that have a per-MHz form are switched together with that form, while
            // incompatible ones are switched alone.
            foreach (var unit in PerMHzUtilities.GetNonAntennaCompatibleUnitList())
            {
                SetPerMHzUnitPairEnabled(value, unit, message);
            }
        }

        private void DisableAntennaUnitExceptDefault(string message)
        {
            foreach (var unit in PerMHzUtilities.GetAntennaUnitList())
            {
                // A unit stays enabled only if it equals the current default. With default dBuV no
                // antenna unit matches, so all of them are disabled.
                SetPerMHzUnitPairEnabled((_yaxisUnit.DefaultValue == unit), unit, message);
            }
        }

    }
}
