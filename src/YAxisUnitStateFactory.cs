/*
 * Builds three parameters for the EMI receiver's amplitude display: the selectable y-axis unit, a
 * stored previous log unit, and a per-MHz on/off state bound to a SCPI command. All setup happens
 * in the constructor, with error messages for disabled choices drawn from the EMIReceiver resource
 * catalog.
 */
using Agilent.SA.Application;
using Agilent.SA.Data;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
	public class YAxisUnitStateFactory : StateFactoryBase
	{
		private IAmplitudeUnitParameter m_yAxisUnit;
		private IAmplitudeUnitParameter m_prevYaxisUnit;
		private IBooleanParameter _perMHzState;

		public YAxisUnitStateFactory( IDataDictionary data ) : base("YAxisUnitStateFactory")
		{
			// Starts and resets to dBµV, and is marked to be saved and recalled with instrument
			// state.
			m_yAxisUnit = new AmplitudeUnitParameter(null);
			m_yAxisUnit.Key = "Y Axis Unit";
			m_yAxisUnit.DefaultValue = AntennaAmplitudeUnit.DecibelMicrovolt;
			m_yAxisUnit.Value = AntennaAmplitudeUnit.DecibelMicrovolt;
			m_yAxisUnit.SaveRecallType = RegistrySaveRecallEnum.AlwaysSaveAndRecall;

			// The resource manager comes from the service provider, so that service must be
			// registered before this factory is built.
			ISAResourceManagerFactory sRFactory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>( );
			ISAResourceManager sRManager = sRFactory.GetResourceManager( "EMIReceiver" );
			string logYUnavail = sRManager.GetMessage( "EMIReceiver.YUnitsEmiUnavailable" );

			m_yAxisUnit.DisabledErrorMessage = logYUnavail;


			// These five units cannot be selected; choosing one yields the unavailable message
			// assigned just below.
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.AmperePerMeterMHz ).Enabled = false;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.PicoWattPerMHz ).Enabled = false;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPerm ).Enabled = false;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPicoTeslaPerMHz ).Enabled = false;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMicrovoltPerMHz ).Enabled = false;


			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.AmperePerMeterMHz ).DisabledErrorMessage = logYUnavail;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.PicoWattPerMHz ).DisabledErrorMessage = logYUnavail;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPerm ).DisabledErrorMessage = logYUnavail;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPicoTeslaPerMHz ).DisabledErrorMessage = logYUnavail;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMicrovoltPerMHz ).DisabledErrorMessage = logYUnavail;

			string activeAntennaUnitOnly = sRManager.GetMessage( "EMIReceiver.ActiveAntennaUnitOnly" );

			// Only the message is set for these units; they stay enabled after this constructor,
			// and the message takes effect if one of them is disabled later.
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.Volt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMillivolt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPicowatt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelPicoTesla ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMicrovolt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMicroampere ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.Ampere ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMilliwatt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.Watt ).DisabledErrorMessage = activeAntennaUnitOnly;
			m_yAxisUnit.GetEnumMemberInfo( AntennaAmplitudeUnit.DecibelMilliampere ).DisabledErrorMessage = activeAntennaUnitOnly;


			// Holds the previous log unit, also defaulting to dBµV; unlike the y-axis unit, it
			// gets no save-recall type or SCPI command here.
			m_prevYaxisUnit = new AmplitudeUnitParameter(null);
			m_prevYaxisUnit.Key = "LogYAxisUnits";
			m_prevYaxisUnit.DefaultValue = AntennaAmplitudeUnit.DecibelMicrovolt;
			m_prevYaxisUnit.Value = m_prevYaxisUnit.DefaultValue;

			_perMHzState = new BooleanParameter();
			_perMHzState.Key = "PerMHzState";
			_perMHzState.DefaultValue = false;
			_perMHzState.Value = _perMHzState.DefaultValue;

			// When the per-MHz switch is disabled, it reports that the command needs an upgrade;
			// its value is saved and recalled, and it is set through UNIT:POWer:PMHZ.
			_perMHzState.DisabledErrorMessage = ApplicationResourceHelper.GetMessage( ResourceCatalog.files.Common.CommonResources.ErrMsg_CommandUpgradeRequired );
			_perMHzState.SaveRecallType = RegistrySaveRecallEnum.AlwaysSaveAndRecall;
			SetScpiCommand( _perMHzState, "UNIT:POWer:PMHZ" );

		}

	}
}
