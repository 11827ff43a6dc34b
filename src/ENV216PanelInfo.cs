/*
 * Builds the ENV216 soft panel, which the LISN control panel opens from its ENV216 key through a
 * SoftPanelActivationInfo. The constructor adds two one-shot one-of-N keys for phases N and L1,
 * groups them and binds the group to the "UserPortLine" enum parameter. It then adds a
 * list-selection rotary key bound to the "HighPassFilterMode" boolean. Every key sends clicks made
 * while it is disabled to one handler, which reads three stop flags from the data dictionary and
 * posts a measurement-running advisory unless all three are true.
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
using Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Measurements.FrequencyScan;
namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// ENV216PanelInfo.
    /// </summary>
    public class ENV216PanelInfo : SoftPanelInfo
    {
        private IOneOfNSelectionSoftKeyInfo m_phaseN;

        private IOneOfNSelectionSoftKeyInfo m_phaseL1;

        protected IRotarySoftKeyInfo m_prescanHighPass;
        private ISAResourceManager m_resources;

        private ISAResourceManagerFactory factory;

        /// <summary>
        /// Initializes a new instance of the ENV216PanelInfo class.
        /// </summary>
        /// <param name="data">System data dictionary.</param>
        public ENV216PanelInfo(IDataDictionary data)
            : base(data)
        {
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            // Resource lookups use the "EMIReceiver" catalog, which also holds the advisory text
            // the disabled-click handler posts.
            m_resources = factory.GetResourceManager("EMIReceiver");
            //Set the info object attributes
            base.Name = "ENV216Panel";
            base.Title = SoftpanelResources.ENV216;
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

            //group the soft keys.
            OneOfNInfoList oneOfNList = new OneOfNInfoList(m_phaseN, m_phaseL1);
            // SafeGet fetches the "UserPortLine" entry typed as an enum parameter, and each key's
            // ButtonData (PhaseN, PhaseL1) is the value that key stands for in it.
            oneOfNList.BindParameter = _dataDictionary.SafeGet<IEnumParameter>("UserPortLine");
            base.OneOfNInfoListCollection.Add(oneOfNList);


            //enables selection of highpass filter in the prescan menu.
            m_prescanHighPass = base.AddRotaryKey(RotaryStyle.ListSelection, SoftpanelResources.Highpass);
            ((ISoftKeyInfo)m_prescanHighPass).HelpContext = 32084;
            ((ISoftKeyInfo)m_prescanHighPass).Position = 4;
            // The rotary key shows its selection from this boolean, and the two elements below
            // pair each label with the value it selects, so picking "Off" writes false.
            m_prescanHighPass.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>("HighPassFilterMode");
            m_prescanHighPass.AddElement("On", true);
            m_prescanHighPass.AddElement("Off", false);
            ((ISoftKeyInfo)m_prescanHighPass).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
		}

        private void OnButton_DisabledClick(object sender, EventArgs e)
        {
            ISAResourceManagerFactory factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            ISAResourceManager m_resources = factory.GetResourceManager("EMIReceiver");
            IMessageService srv = InstrumentServiceProvider.GetService<IMessageService>();
            // The as casts give null when an entry is not a boolean parameter, and the Value reads
            // below expect all three to be present.
            IBooleanParameter scanIsRemeasStopped = _dataDictionary[NameStrings.IsRemeasStopped] as IBooleanParameter;
            IBooleanParameter scanIsFMStopped = _dataDictionary[NameStrings.IsFMStopped] as IBooleanParameter;
            IBooleanParameter scanIsScanStopped = _dataDictionary[NameStrings.IsScanStopped] as IBooleanParameter;
            if (srv != null)
            {
                // Example: scan and FM stopped but remeasure still running (true, true, false)
                // fails this test and takes the advisory branch; with all three true no advisory
                // is posted.
                if (scanIsScanStopped.Value == true && scanIsFMStopped.Value == true && scanIsRemeasStopped.Value == true)
                {
                    ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.MsgMeasureCompleted);
                }
                else
                {
                    // The advisory text comes from the "EMIReceiver.MeasurementRunning" entry of
                    // the resource manager obtained at the top of this handler.
                    srv.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
                }
            }
		}

    }
}
