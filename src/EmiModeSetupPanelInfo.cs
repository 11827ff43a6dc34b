/*
 * Builds the two-page mode setup soft panel of the EMI receiver. The first page holds keys for EMC
 * standard, IDN response, meters, autorange attenuation protection, an optional noise reduction
 * key and global settings. The second page holds an optional LISN control key and
 * restore-mode-defaults. The constructor stores the EMIReceiverApp from args[0] before building
 * the pages, because the EMC standard and LISN keys pass it on to their child panels and its
 * measurement name decides the meter key state and which handlers are registered. Registered
 * handlers keep supplemental texts in step with the NoiseCorrections and EmcStandard parameters
 * and, in a frequency scan, enable LISN control only while scan, FM and remeasure are all stopped.
 */
using System;
using Agilent.SA.Types;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using System.Windows.Forms;
using Agilent.SA.Application.ResourceCatalog;  
using Agilent.SA.Application.ResourceCatalog.files.Common;
namespace Agilent.SA.EMIReceiver
{
    public class EmiModeSetupPanelInfo : SoftPanelInfo
    {   
        /// <summary>
        /// Its supplemental text shows the current EMC standard, written by UpdateEMCStandard.
        /// </summary>
        protected IBranchSoftKeyInfo m_emcStd;
        protected IOneOfNMenuSoftKeyInfo m_idnModel;
        protected IBranchSoftKeyInfo m_bargraph;
        protected IRotarySoftKeyInfo m_autoRangeAttenProtectionState;
        /// <summary>
        /// Stays null unless NoiseCorrections exists and a noise floor or phase noise license is
        /// present; NoiseCorrection_ValueChanged checks for that.
        /// </summary>
        protected IBranchSoftKeyInfo m_NoiseReductionKey;
        protected IAlertGreenSoftKeyInfo m_restoreModeDefaults;
        protected IBranchSoftKeyInfo m_globalSettings;
        /// <summary>
        /// Created only when LISNLicense is true; every use is guarded by the same flag.
        /// </summary>
        protected IBranchSoftKeyInfo m_lisnControl;
        private EMIReceiverApp m_appView = null;
        /// <summary>
        /// A field initializer, so it is evaluated once per instance before even the base
        /// constructor runs; a license change later is not seen by this panel.
        /// </summary>
        private bool LISNLicense = (Agilent.SA.Utils.LicenseUtil.IsFeatureLicensed("LISNLicense"));
        public EmiModeSetupPanelInfo(IDataDictionary data, object[] args)
            : base(data, args)
        {
            // Must be assigned before InitializePanel1, which hands m_appView to the EMC standard
            // panel and reads its measurement name.
            m_appView = (EMIReceiverApp)(args[0]);
            InitializePanel1();
            // Keys added before the break form the first page, those added after it form the
            // second.
            AddPageBreak();
            InitializePanel2();

            AddEventInfo(_dataDictionary["NoiseCorrections"], NoiseCorrection_ValueChanged, DictionaryEventTypes.AfterValueChanged, true);
            AddEventInfo(_dataDictionary[Names.EmcStandard], UpdateEMCStandard, DictionaryEventTypes.AfterValueChanged, true);
            // All three stop flags go to one handler, which recomputes the LISN key state from all
            // of them on each change.
            if(m_appView.CurrentMeasurement.Name == "FSCan")
            {
                AddEventInfo(_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsScanStopped], OnScanSequenceStateChanged, DictionaryEventTypes.AfterValueChanged, true);
                AddEventInfo(_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsFMStopped], OnScanSequenceStateChanged, DictionaryEventTypes.AfterValueChanged, true);
                AddEventInfo(_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsRemeasStopped], OnScanSequenceStateChanged, DictionaryEventTypes.AfterValueChanged, true);
            }
        }

        /// <summary>
        /// The soft panel is initialized
        /// </summary>
        private void InitializePanel1()
        {
            Name = "EmiModeSetupPanel";
            Title = SoftpanelResources.ModeSetupTitle;
            //help
            HelpContext = 32021;

            // EMC Standard button
            m_emcStd = AddBranchKey(BranchStyle.WideTitle, SoftpanelResources.EmcStandard, null, null);
            m_emcStd.Position = 0;
            //help
            m_emcStd.HelpContext = 32022;
            // EMCStandardPanelInfo casts args[0] to EMIReceiverApp, so the app must be the first
            // activation argument.
            m_emcStd.BranchContext = new SoftPanelActivationInfo(typeof(EMCStandardPanelInfo), new object[] { (object)m_appView });
            // IDN response button
            m_idnModel = SoftKeyInfoFactory.CreateInstance( m_idnModel );

            m_idnModel.SetMultilineLabels(SoftpanelResources.ModeIDNResponse);
            m_idnModel.ButtonStyle = OneOfNBranchStyle.ChangingBranchButton;
            m_idnModel.MenuTitle = SoftpanelResources.IdnResponseTitle;
            m_idnModel.Param = _dataDictionary[Names.IdnModel] as IParameter;
            m_idnModel.Add(IdnModel.System, SoftpanelResources.SystemIdnResponse, "", "System", -1, null);
            m_idnModel.Add(IdnModel.ESU, SoftpanelResources.ESU, null, null, -1, null);
            m_idnModel.Add(IdnModel.ESL, SoftpanelResources.ESL, null, null, -1, null);
            m_idnModel.Add(IdnModel.ESR, SoftpanelResources.ESR, null, null, -1, null);
            m_idnModel.Position = 1;
            //help
            m_idnModel.HelpContext = 32026;
            Add(m_idnModel);

            // Meter control panel
            m_bargraph = AddBranchKey(BranchStyle.SingleButton, SoftpanelResources.MetersControl, null, null);
            m_bargraph.Position = 2;
            //help
            m_bargraph.HelpContext = 32027;
            m_bargraph.BranchContext = new SoftPanelActivationInfo(typeof(BarGraphCtrlPanelInfo));

            //Autorange Atten Protection
            m_autoRangeAttenProtectionState = AddRotaryKey(RotaryStyle.AcceptApply, SoftpanelResources.AutorangeAtten10dBMinimum);
            m_autoRangeAttenProtectionState.AddElement(SoftpanelResources.On, true);
            m_autoRangeAttenProtectionState.AddElement(SoftpanelResources.Off, false);
            m_autoRangeAttenProtectionState.Enabled = true;
            m_autoRangeAttenProtectionState.HelpContext = 32060;
            m_autoRangeAttenProtectionState.KeyState = SoftKeyStates.Enabled;
            m_autoRangeAttenProtectionState.Position = 3;
            m_autoRangeAttenProtectionState.SelectedBooleanParameter = _dataDictionary[Names.AutoRangeAttenProtection] as IBooleanParameter;
            m_autoRangeAttenProtectionState.DisabledClick = OnButton_DisabledClick;

            //noise reduction
            if (_dataDictionary.Contains("NoiseCorrections"))
            {
                if (Agilent.SA.Utils.LicenseUtil.IsAnyFeatureLicensed(new string[] { "NoiseFloorExtension", "PhaseNoiseCompensation" }))
                {
                    m_NoiseReductionKey = AddBranchKey(BranchStyle.CombinColorBranch, SoftpanelResources.NoiseReduction, null, null);                  
                    m_NoiseReductionKey.HelpContext = 4032;
                    m_NoiseReductionKey.Position = 4;

                    m_NoiseReductionKey.BranchContext = new SoftPanelActivationInfo(typeof(EmiNoiseReducPanelInfo));
                    // Called directly so the NFE text is set at once instead of waiting for the
                    // first value change.
                    NoiseCorrection_ValueChanged(this, EventArgs.Empty); //Update the NFE Text
                }
            }

            //Global settings panel
            m_globalSettings = AddBranchKey(BranchStyle.WideText, SoftpanelResources.GlobalSettings, null, null);
            m_globalSettings.SetMultilineSupplemental(SoftpanelResources.AllModesInBracket);
            m_globalSettings.Position = 5;
            m_globalSettings.BranchContext = new SoftPanelActivationInfo(typeof(EMIGlobalSettingsSoftPanelInfo), new object[] { true });
            //help
            m_globalSettings.HelpContext = 32041;
            // The meter control key is disabled in the disturbance analyzer and enabled in every
            // other measurement.
            if (m_appView.CurrentMeasurement.Name == "DANalyzer")
                m_bargraph.Enabled = false;
            else
                m_bargraph.Enabled = true;
        }
        /// <summary>
        /// Second softpanel
        /// </summary>
        private void InitializePanel2()
        {
            Name = "EmiModeSetupPanel2";
            Title = SoftpanelResources.ModeSetupTitle;
            

            //LISN Control panel
            if (LISNLicense)
            {
                m_lisnControl = AddBranchKey(BranchStyle.SingleButton, SoftpanelResources.LISNControl, null, null);
                m_lisnControl.HelpContext = 32081;
                m_lisnControl.Position = 0;
                // LisnControlPanelInfo receives the app as its first activation argument.
                m_lisnControl.BranchContext = new SoftPanelActivationInfo(typeof(LisnControlPanelInfo), new object[] { m_appView });
                m_lisnControl.DisabledClick = OnButton_DisabledClick;
            }
            // Set up as a command key with an OK/Cancel warning box; OnRestoreModeDefBtnClick does
            // the preset.
            m_restoreModeDefaults = SoftKeyInfoFactory.CreateInstance(m_restoreModeDefaults);
            m_restoreModeDefaults.ButtonStyle = GreenButtonStyle.Command;
            //help
            m_restoreModeDefaults.HelpContext = 32040;
            m_restoreModeDefaults.KeyState = SoftKeyStates.Enabled;
            m_restoreModeDefaults.SetMultilineLabels(SoftpanelResources.RestoreModeDefaults);
            m_restoreModeDefaults.MsgBoxButtons = MessageBoxButtons.OKCancel;
            m_restoreModeDefaults.MsgBoxCaption = ApplicationResourceHelper.GetMessage(CommonResources.AgilentSpectrumAnalyzer);
            m_restoreModeDefaults.MsgBoxIcon = MessageBoxIcon.Warning;
            m_restoreModeDefaults.MsgBoxMessage = ApplicationResourceHelper.GetMessage(CommonResources.WarningRestoreModeDefaults);
            m_restoreModeDefaults.Name = "_RestoreModeDefaults";
            m_restoreModeDefaults.Position = 5;
            m_restoreModeDefaults.Click = OnRestoreModeDefBtnClick;
            Add(m_restoreModeDefaults);
        }

        /// <summary>
        /// Example: scan stopped and FM stopped but remeasure still running gives false, so the
        /// LISN key stays disabled until all three flags are true.
        /// </summary>
        private void OnScanSequenceStateChanged(object sender, EventArgs e)
        {
            IBooleanParameter isRemeasStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsRemeasStopped] as IBooleanParameter);
            IBooleanParameter isFMStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsFMStopped] as IBooleanParameter);
            IBooleanParameter isScanStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsScanStopped] as IBooleanParameter);
            if (LISNLicense)
            {
                m_lisnControl.Enabled = isFMStopped.Value && isScanStopped.Value && isRemeasStopped.Value;
            }
        }

        /// <summary>
        /// Shared by the attenuation protection and LISN keys; it always posts the
        /// measurement-running advisory, and nothing at all if there is no message service.
        /// </summary>
        private void OnButton_DisabledClick(object sender, EventArgs e)
        {
            ISAResourceManagerFactory resFac = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            ISAResourceManager resourceManager = resFac.GetResourceManager("EMIReceiver");
            IMessageService ms = InstrumentServiceProvider.GetService<IMessageService>();
            if (ms != null)
            {
                ms.PostAdvisoryMsg(resourceManager.GetMessage("EMIReceiver.MeasurementRunning"));
            }
        }

        /// <summary>
        /// update the value for noise reduction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoiseCorrection_ValueChanged(object sender, EventArgs e)
        {
            // The label is built from the parameter value's ToString inside "[NFE:...]". With no
            // noise reduction key this does nothing.
            IOnOffParameter onOffParam = _dataDictionary.SafeGet<IOnOffParameter>("NoiseCorrections");
            if (m_NoiseReductionKey != null)
            {
                m_NoiseReductionKey.IndirectText = "[NFE:" + onOffParam.Value.ToString() + "]";
            }
        }

        /// <summary>
        /// Runs a mode-restore preset through the state manager; without that service the click
        /// does nothing.
        /// </summary>
        private void OnRestoreModeDefBtnClick(object sender, EventArgs e)
        {
            IStateManager sm = InstrumentServiceProvider.GetService<IStateManager>();
            if (sm != null)
            {
                sm.Preset(Agilent.SA.InstInterfaces.PresetType.ModeRestore);
            }
        }

        /// <summary>
        /// Shows the chosen standard as supplemental text on the EMC standard key, for example Mil
        /// gives "MIL". A value outside the three cases leaves the previous text in place.
        /// </summary>
        private void UpdateEMCStandard(object sender, EventArgs e)
        {
            IEnumParameter emcStandard = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);

            switch ((EmcStandard)emcStandard.Value)
            {
                case EmcStandard.Cispr:
                    m_emcStd.SupplementalText = "CISPR";
                    break;
                case EmcStandard.Mil:
                    m_emcStd.SupplementalText = "MIL";
                    break;
                case EmcStandard.None:
                    m_emcStd.SupplementalText = "None";
                    break;
            }
        }

    }
}
