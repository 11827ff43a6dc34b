/*
 * Builds the ESH2Z5 soft panel, which the LISN control panel opens from its ESH2Z5 key through a
 * SoftPanelActivationInfo. The constructor adds four one-shot one-of-N keys for phases N, L1, L2
 * and L3 at positions 0 to 3, groups them and binds the group to the "UserPortLine" enum
 * parameter. It then adds a list-selection rotary key at position 5 bound to the "LISNPEarth"
 * enum, offering grounded and floated protective earth. Every key routes clicks made while
 * disabled to one handler, which posts a measurement-running advisory unless the scan, FM and
 * remeasure stop flags are all true.
 */
using System;
using Agilent.SA.AppCommon; //needed for SoftKey, RotaryStyle,ChoiceStyle
using Agilent.SA.Types; //needed for Enumderations
using Agilent.SA.InstInterfaces; //needed for IDataDictionary
using Agilent.SA.Application; //for interface definitions
using Agilent.SA.InstConfInterfaces; //for interface definitions
using Keysight.SA.Data;
using Keysight.SA;
using Agilent.SA.Instrument;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Measurements.FrequencyScan;
namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// ESH2Z5PanelInfo.
    /// </summary>
    public class ESH2Z5PanelInfo : SoftPanelInfo
    {
        /// <summary>
        /// Protected, unlike the phase keys, so a derived panel can reach the protective-earth key.
        /// </summary>
        protected IRotarySoftKeyInfo m_prescanPE;

        private IOneOfNSelectionSoftKeyInfo m_phaseN;

        private IOneOfNSelectionSoftKeyInfo m_phaseL1;

        private IOneOfNSelectionSoftKeyInfo m_phaseL2;

        private IOneOfNSelectionSoftKeyInfo m_phaseL3;
        private ISAResourceManager m_resources;

        private ISAResourceManagerFactory factory;

        /// <summary>
        /// Initializes a new instance of the ESH2Z5PanelInfo class.
        /// </summary>
        /// <param name="data">System data dictionary.</param>
        public ESH2Z5PanelInfo(IDataDictionary data)
            : base(data)
        {
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            // Resolved once per panel from the instrument service provider, under the
            // "EMIReceiver" catalog that holds the advisory text.
            m_resources = factory.GetResourceManager("EMIReceiver");
            //Set the info object attributes
            base.Name = "ESH2Z5Panel";
            base.Title = SoftpanelResources.ESH2Z5;
            base.HelpContext = 32082;
            //enables selection of phase N.
            m_phaseN = base.AddOneOfnSelectionKey(ImmediateActionStyle.OneShot, SoftpanelResources.PhaseN);
            ((IOneOfNSelectionInfo)m_phaseN).ButtonData = UserPortLine.PhaseN;
            ((ISoftKeyInfo)m_phaseN).HelpContext = 32083;
            ((ISoftKeyInfo)m_phaseN).Position = 0;
			((ISoftKeyInfo)m_phaseN).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
            //enables selection of phase L1.
            m_phaseL1 = base.AddOneOfnSelectionKey(ImmediateActionStyle.OneShot, SoftpanelResources.PhaseL1);
            ((IOneOfNSelectionInfo)m_phaseL1).ButtonData = UserPortLine.PhaseL1;
            ((ISoftKeyInfo)m_phaseL1).HelpContext = 32083;
            ((ISoftKeyInfo)m_phaseL1).Position = 1;
			((ISoftKeyInfo)m_phaseL1).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
            //enables selection of phase L2.
            m_phaseL2 = base.AddOneOfnSelectionKey(ImmediateActionStyle.OneShot, SoftpanelResources.PhaseL2);
            ((IOneOfNSelectionInfo)m_phaseL2).ButtonData = UserPortLine.PhaseL2;
            ((ISoftKeyInfo)m_phaseL2).HelpContext = 32083;
            ((ISoftKeyInfo)m_phaseL2).Position = 2;
			((ISoftKeyInfo)m_phaseL2).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
            //enables selection of phase L3.
            m_phaseL3 = base.AddOneOfnSelectionKey(ImmediateActionStyle.OneShot, SoftpanelResources.PhaseL3);
            ((IOneOfNSelectionInfo)m_phaseL3).ButtonData = UserPortLine.PhaseL3;
            ((ISoftKeyInfo)m_phaseL3).HelpContext = 32083;
            ((ISoftKeyInfo)m_phaseL3).Position = 3;
            ((ISoftKeyInfo)m_phaseL3).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
            //group the soft keys
            OneOfNInfoList oneOfNList = new OneOfNInfoList(m_phaseN, m_phaseL1, m_phaseL2, m_phaseL3);
            // The group lists N, L1, L2, L3 in order, and each key's ButtonData is the
            // UserPortLine value that key stands for in the bound parameter.
            oneOfNList.BindParameter = _dataDictionary.SafeGet<IEnumParameter>("UserPortLine");
            base.OneOfNInfoListCollection.Add(oneOfNList);

            //enables selection of the protective earth setting.
            m_prescanPE = base.AddRotaryKey(RotaryStyle.ListSelection, SoftpanelResources.ProtectiveEarth);
            ((ISoftKeyInfo)m_prescanPE).HelpContext = 32085;
            ((ISoftKeyInfo)m_prescanPE).Position = 5;
            // The rotary key reflects "LISNPEarth" as an enum parameter, so the values added below
            // must be LISNPEarthNoOFF members the parameter accepts.
            m_prescanPE.SelectedEnumParameter = _dataDictionary.SafeGet<IEnumParameter>("LISNPEarth");
            // Each element pairs a short label with the enum value it selects: "GRO" selects
            // Grounded, "FLO" selects Floated; the element type offers no off choice.
            m_prescanPE.AddElement("GRO", LISNPEarthNoOFF.Grounded);
            m_prescanPE.AddElement("FLO", LISNPEarthNoOFF.Floated);
			((ISoftKeyInfo)m_prescanPE).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
		}

        private void OnButton_DisabledClick(object sender, EventArgs e)
        {
            ISAResourceManagerFactory factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            ISAResourceManager m_resources = factory.GetResourceManager("EMIReceiver");
            IMessageService srv = InstrumentServiceProvider.GetService<IMessageService>();
            // The as casts give null when an entry is not a boolean parameter, and the test below
            // reads Value from all three.
            IBooleanParameter scanIsRemeasStopped = _dataDictionary[NameStrings.IsRemeasStopped] as IBooleanParameter;
            IBooleanParameter scanIsFMStopped = _dataDictionary[NameStrings.IsFMStopped] as IBooleanParameter;
            IBooleanParameter scanIsScanStopped = _dataDictionary[NameStrings.IsScanStopped] as IBooleanParameter;
            // All three flags must be true to skip the advisory; for example scan stopped, FM
            // still running, remeasure stopped (true, false, true) posts the running message.
            if (scanIsScanStopped.Value==true && scanIsFMStopped.Value==true && scanIsRemeasStopped.Value == true)
            {
                ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.MsgMeasureCompleted);
            }
            else
            {
                // srv is used without a null test here, so this branch expects the message service
                // to be registered; the text is the "EMIReceiver.MeasurementRunning" entry.
                srv.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
            }
        }
    }
}
