/*
 * Creates the mode-wide setup parameters and binds each to its SCPI command: the EMC standard and
 * the standard it presets to, a monitor flag, the IDN model and noise floor extension. The keys
 * come from Names, the same ones ModeESUBwccStateFactory reads, so these values decide which
 * bandwidth types that factory accepts.
 */
namespace Agilent.SA.EMIReceiver
{
	using Keysight.Ccl.Api;
	using Keysight.Ccl.Api.UI;
	using Keysight.Ccl.Api.UI.Scpi;

	using Agilent.SA.Application;
	using Agilent.SA.InstInterfaces;
	using Agilent.SA.UIUtils;
	using Agilent.SA.Utils;

	using Keysight.SA.Data;
	#region StateFactory

    public class ModeSetupStateFactory : StateFactoryBase
	{
        protected IEnumParameter m_emcSelection;
        protected IEnumParameter m_emcSelectionPresetTo; // control for EMCSelection Preset Type
        protected IEnumParameter m_idnModel;
        protected IBooleanParameter m_emcSelectionMonitor; // control variable used for monitoring the state of EmcStandard release the EMIBarGraph settings

		// Noise Floor Extension
        private IOnOffParameter m_noiseFloorExtension;

		public ModeSetupStateFactory(IDataDictionary data) : base("ModeSetupStateFactory")
		{
			// EMI Selection
			m_emcSelection = new EnumParameter<Agilent.SA.Types.EmcStandard>(true);
            m_emcSelection.Key = Names.EmcStandard;
            // It starts at Std, so SetBWType refuses Type3dB, Type6dB, Impulse and Noise until the
            // standard is set Off.
            m_emcSelection.DefaultValue = m_emcSelection.Value = Agilent.SA.Types.EmcStandard.Std;
            
            m_emcSelection.SaveRecallType = 22;

			this.SetScpiCommand(m_emcSelection, "[:SENSe]:EMC:STANdard[:SELect]");

			// EmcStandard Preset To
			m_emcSelectionPresetTo = new EnumParameter<Agilent.SA.Types.EmcStandard>(true);
            m_emcSelectionPresetTo.Key = Names.EmcStandardPresetTo;
			m_emcSelectionPresetTo.DefaultValue = m_emcSelectionPresetTo.Value = Agilent.SA.Types.EmcStandard.Std;

            m_emcSelectionPresetTo.SaveRecallType = 21;

			this.SetScpiCommand(m_emcSelectionPresetTo, "[:SENSe]:EMC:STANdard:PRESet");
            
            
			// The monitor flag gets a key and a false default but no SCPI command and no
			// SaveRecallType here.
			m_emcSelectionMonitor = new BooleanParameter();
            m_emcSelectionMonitor.Key = Names.EmcStandardMonitor;
			m_emcSelectionMonitor.DefaultValue = false;
			m_emcSelectionMonitor.Value = m_emcSelectionMonitor.DefaultValue;

			m_idnModel = new EnumParameter<Agilent.SA.Types.IdnModel>(true);
            m_idnModel.Key = Names.IdnModel;
			// Off by default. In that state SetBWType accepts Noise instead of forcing the 3 dB
			// filter.
			m_idnModel.DefaultValue = m_idnModel.Value = Agilent.SA.Types.IdnModel.Off;

            m_idnModel.SaveRecallType = 21;

            m_idnModel.CustomerVisible = false;
			this.SetScpiCommand(m_idnModel, ":DIAGnostic:IDN:MODel");

			// Noise floor extension starts off, and its commands are added through the base
			// class's _scpiExtender.
			m_noiseFloorExtension = Agilent.SA.Measurements.NoiseReducStateFactory.CreateNfeState(false);
            Agilent.SA.Measurements.NoiseReducStateFactory.AddNfeScpi(_scpiExtender, m_noiseFloorExtension, null);

		}

		#endregion StateFactory
	}
}
