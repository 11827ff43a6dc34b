/*
 * Builds the soft-key panel where the user picks the EMC standard (None, CISPR or MIL) and the
 * standard used on preset. Clicking one of the three selection keys writes the EmcStandard enum
 * parameter. A handler registered for that parameter then reads it back and marks which key is
 * selected, so the highlight follows the parameter whatever changed it. The constructor expects
 * args[0] to be the EMIReceiverApp, and the current measurement name decides which extra
 * parameters are watched to enable or disable keys while a frequency scan or disturbance analysis
 * is under way.
 */
using System;
using Agilent.SA.Types;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using System.Windows.Forms;

namespace Agilent.SA.EMIReceiver
{
    public class EMCStandardPanelInfo : SoftPanelInfo
    {
        /// <summary>
        /// Selection keys joined into one one-of-N group in the constructor; each carries its
        /// EmcStandard value as ButtonData.
        /// </summary>
        IOneOfNSelectionSoftKeyInfo _None;
        IOneOfNSelectionSoftKeyInfo _Cispr;
        IOneOfNSelectionSoftKeyInfo _Mil;
        /// <summary>
        /// Menu key bound straight to the EmcStandardPresetTo parameter, so it needs no click
        /// handler of its own.
        /// </summary>
        IOneOfNMenuSoftKeyInfo _PresetTo;
        /// <summary>
        /// Set from args[0] in the constructor; a missing argument or one of another type throws
        /// there.
        /// </summary>
        private EMIReceiverApp m_appView = null;

        public EMCStandardPanelInfo(IDataDictionary data, object[] args)
            : base(data, args)
        {
            Title = SoftpanelResources.EmcStdTitle;
            Name = this.ToString();
            HelpContext = 32022;

            m_appView = (EMIReceiverApp)(args[0]);
            _None = AddOneOfnSelectionKey(ImmediateActionStyle.WideText, SoftpanelResources.None);

            _None.ButtonData = EmcStandard.None;
            _None.UserEnabled = true;
            _None.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _None.Click = OnNone_Click;
            // Only the None key gets a disabled-click handler, which posts an advisory message
            // when the key is touched while disabled.
            _None.DisabledClick = OnButtonDisabledClick;

            _Cispr = AddOneOfnSelectionKey(ImmediateActionStyle.MultilineText, SoftpanelResources.Cispr);

            _Cispr.ButtonData = EmcStandard.Cispr;
            _Cispr.UserEnabled = true;
            _Cispr.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _Cispr.Click = OnCISPR_Click;

            _Mil = AddOneOfnSelectionKey(ImmediateActionStyle.MultilineText, SoftpanelResources.Mil);
            _Mil.ButtonData = EmcStandard.Mil;
            _Mil.BranchContext = SoftPanelInfo.ReturnToPrevious;
            _Mil.UserEnabled = true;
            _Mil.Click = OnMIL_Click;

            _PresetTo = SoftKeyInfoFactory.CreateInstance(_PresetTo);
            _PresetTo.SetMultilineLabels(SoftpanelResources.Cispr);
            _PresetTo.ButtonStyle = OneOfNBranchStyle.OneOfNSelection;
            _PresetTo.SetMultilineLabels(SoftpanelResources.PresetTo);
            // The as-cast leaves Param null if the entry is not an IParameter.
            _PresetTo.Param = _dataDictionary[Names.EmcStandardPresetTo] as IParameter;
            // Each choice reuses the menu key's own help context.
            _PresetTo.Add(EmcStandard.None, SoftpanelResources.None, 32079);
            _PresetTo.Add(EmcStandard.Cispr, SoftpanelResources.Cispr, 32079);
            _PresetTo.Add(EmcStandard.Mil, SoftpanelResources.Mil, 32079);

            _PresetTo.Position = 4;
            _PresetTo.HelpContext = 32079;
            Add(_PresetTo);
          
            // Add 1of N group
            OneOfNInfoList l = new OneOfNInfoList(new IOneOfNSelectionInfo[] { _None, _Cispr, _Mil });
            // Binds the three keys as a group to the EmcStandard parameter.
            l.BindParameter = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);
            OneOfNInfoListCollection.Add(l);

            // UpdateEMCStandard writes KeyState on all three keys, so they must exist before this
            // handler can run.
            AddEventInfo(_dataDictionary[Names.EmcStandard], UpdateEMCStandard, DictionaryEventTypes.AfterValueChanged, true);
            // Exact, case-sensitive match on the measurement name; for any other measurement
            // neither extra handler is registered and the keys keep their initial enabled state.
            if (m_appView.CurrentMeasurement.Name == "FSCan")
            {
                AddEventInfo(_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.ScanType], OnScanSequenceStateChanged, DictionaryEventTypes.AfterValueChanged, true);
            }
            if (m_appView.CurrentMeasurement.Name == "DANalyzer")
            {
                AddEventInfo(_dataDictionary[Agilent.SA.Measurements.DisturbanceAnalyzer.NameStrings.m_isStart], OnClickScanStateChanged, DictionaryEventTypes.AfterValueChanged, true);
            }
        }
        /// <summary>
        /// In a frequency scan, disables only the None key when the scan type is FreqMask and
        /// enables it for any other type. A null ScanType entry would throw at Value.
        /// </summary>
        private void OnScanSequenceStateChanged(object sender, EventArgs e)
        {
            IEnumParameter scanType = _dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.ScanType] as IEnumParameter;
            if ((Agilent.SA.Measurements.FrequencyScan.ScanType)scanType.Value != Agilent.SA.Measurements.FrequencyScan.ScanType.FreqMask)
            {
                _None.Enabled = true;
            }
            else
            {
                _None.Enabled = false;
            }
        }
        /// <summary>
        /// While the disturbance analyzer reports started, all three standard keys are disabled. A
        /// missing or non-boolean m_isStart entry counts as not started and re-enables them.
        /// </summary>
        private void OnClickScanStateChanged(object sender, EventArgs e)
        {
            IBooleanParameter m_isStart = _dataDictionary[Agilent.SA.Measurements.DisturbanceAnalyzer.NameStrings.m_isStart] as IBooleanParameter;
            if (m_isStart != null && m_isStart.Value)
            {
                _None.Enabled = false;
                _Cispr.Enabled = false;
                _Mil.Enabled = false;
            }
            else
            {
                _None.Enabled = true;
                _Cispr.Enabled = true;
                _Mil.Enabled = true;
            }
        }

        /// <summary>
        /// Keeps exactly one key shown as selected, for example Cispr gives Cispr SelectedEnabled
        /// and None and Mil plain Enabled. A value outside the three cases leaves every KeyState
        /// unchanged.
        /// </summary>
        private void UpdateEMCStandard(object sender, EventArgs e)
        {
            IEnumParameter emcStandard = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);

            switch ((EmcStandard)emcStandard.Value)
            {
                case EmcStandard.None:
                    _None.KeyState = SoftKeyStates.SelectedEnabled;
                    _Cispr.KeyState = SoftKeyStates.Enabled;
                    _Mil.KeyState = SoftKeyStates.Enabled;
                    break;
                case EmcStandard.Cispr:
                    _None.KeyState = SoftKeyStates.Enabled;
                    _Cispr.KeyState = SoftKeyStates.SelectedEnabled;
                    _Mil.KeyState = SoftKeyStates.Enabled;
                    break;
                case EmcStandard.Mil:
                    _None.KeyState = SoftKeyStates.Enabled;
                    _Cispr.KeyState = SoftKeyStates.Enabled;
                    _Mil.KeyState = SoftKeyStates.SelectedEnabled;
                    break;
            }
        }

        #region Event Handlers
        //called if the user toches a disabled softkey in this panel
        //display an appropriate error message
        void OnButtonDisabledClick(object sender, EventArgs e)
        {

            // These flags are read only after the message service is found, so a missing entry
            // throws only in that branch.
            IBooleanParameter isRemeasStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsRemeasStopped] as IBooleanParameter);
            IBooleanParameter isFMStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsFMStopped] as IBooleanParameter);
            IBooleanParameter isScanStopped = (_dataDictionary[Agilent.SA.Measurements.FrequencyScan.NameStrings.IsScanStopped] as IBooleanParameter);

            ISAResourceManagerFactory resFac = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            ISAResourceManager resourceManager = resFac.GetResourceManager("EMIReceiver");
            IMessageService ms = InstrumentServiceProvider.GetService<IMessageService>();
            if (ms != null)
            {
                // All three stopped means nothing is running, so the key is unavailable for
                // another reason. If any one is still false, for example the scan is stopped but
                // FM is not, the measurement-running message is shown.
                if (isScanStopped.Value && isFMStopped.Value && isRemeasStopped.Value)
                {
                    ms.PostAdvisoryMsg(resourceManager.GetMessage("EMIReceiver.FunctionNotAvailableInTimeDomain"));
                }
                else
                    ms.PostAdvisoryMsg(resourceManager.GetMessage("EMIReceiver.MeasurementRunning"));
            }
        }
        /// <summary>
        /// The click handlers only write the parameter; the key highlight is then updated through
        /// UpdateEMCStandard.
        /// </summary>
        private void OnNone_Click(object sender, EventArgs e)
        {
            IEnumParameter emcStandard = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);
            emcStandard.Value = EmcStandard.None;
        }

        private void OnCISPR_Click(object sender, EventArgs e)
        {
            IEnumParameter emcStandard = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);
            emcStandard.Value = EmcStandard.Cispr;
        }

        private void OnMIL_Click(object sender, EventArgs e)
        {
            IEnumParameter emcStandard = _dataDictionary.SafeGet<IEnumParameter>(Names.EmcStandard);
            emcStandard.Value = EmcStandard.Mil;
        }
        #endregion      
    }
}
