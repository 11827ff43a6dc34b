using System;
using System.Collections.Generic;
using Agilent.SA.AppCommon; //needed for SoftKey, ImmediateActionStyle
using Agilent.SA.Types; //needed for Enumderations
using Agilent.SA.InstInterfaces; //needed for IDataDictionary
using Agilent.SA.Application; //for interface definitions
using Agilent.SA.InstConfInterfaces; //for interface definitions
using Keysight.SA.Data;
using Agilent.SA.Application.Parameters;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Application.ResourceCatalog.files;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.Measurements.FrequencyScan;
namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// LisnControlPanelInfo
    /// Provides the information necessary to construct the LISN Control soft panel, which selects the LISN type
    /// or turns the LISN off.
    /// Input:
    ///     Configuration Data Dictionary.
    ///     Application view
    /// Output:
    ///     Panel definition
    /// </summary>
    public class LisnControlPanelInfo : SoftPanelInfo
    {
        /// <summary>
        /// Selects the ESH2Z5 type and branches to its sub-panel; it is also shown selected when
        /// the type is the ESH2_Z5 biconical variant.
        /// </summary>
        private IOneOfNSelectionBranchSoftKeyInfo m_esh2z5;
        private IOneOfNSelectionBranchSoftKeyInfo m_env216;

        private IOneOfNSelectionSoftKeyInfo m_off;
        private ISAResourceManager m_resources;

        private ISAResourceManagerFactory factory;
        private EMIReceiverApp m_appView;

        /// <summary>
        /// The Lisn Control Soft Panel Info object constructor.
        /// </summary>
        /// <param name="data">System data dictionary.</param>
        /// <param name="args">User arguemnts.</param>
        public LisnControlPanelInfo(IDataDictionary data, object[] args)
            : base(data, args)
        {
            // args[0] must be the EMIReceiverApp view; the constructor throws if args is empty or
            // holds another type, and the view is read below to choose which scan-state events to
            // watch.
            m_appView = (EMIReceiverApp)args[0];

            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            m_resources = factory.GetResourceManager("EMIReceiver");
            //Set the info object attributes
            base.Name = "LisnControlPanelInfo";
            base.Title = SoftpanelResources.LISNControl;
            base.HelpContext = 32081;

            //The following ESH2Z5 button selects the ESH2Z5 LISN and opens its panel
            m_esh2z5 = base.AddOneOfNSelBranchKey(BranchStyle.PushButton, SoftpanelResources.ESH2Z5, null, null);
            ((ISoftKeyInfo)m_esh2z5).KeyState = SoftKeyStates.AlwaysNormal;
            ((IOneOfNSelectionInfo)m_esh2z5).ButtonData = (Agilent.SA.Types.LISNType)LISNType.ESH2_Z5;
            ((IBranchInfo)m_esh2z5).BranchContext = new SoftPanelActivationInfo(typeof(ESH2Z5PanelInfo));
            ((ISoftKeyInfo)m_esh2z5).Click = new EventHandler(this.OnSelectionClick);
            ((ISoftKeyInfo)m_esh2z5).HelpContext = 32082;
			((ISoftKeyInfo)m_esh2z5).Position = 0;
			((ISoftKeyInfo)m_esh2z5).DisabledClick = new EventHandler(this.OnButton_DisabledClick);
            //The following ENV216 button selects the ENV216 LISN and opens its panel
            m_env216 = base.AddOneOfNSelBranchKey(BranchStyle.PushButton, SoftpanelResources.ENV216, null, null);
            ((ISoftKeyInfo)m_env216).KeyState = SoftKeyStates.AlwaysNormal;
            ((IOneOfNSelectionInfo)m_env216).ButtonData = (Agilent.SA.Types.LISNType)LISNType.ENV216;
            ((IBranchInfo)m_env216).BranchContext = new SoftPanelActivationInfo(typeof(ENV216PanelInfo));
            ((ISoftKeyInfo)m_env216).Click = new EventHandler(this.OnSelectionClick);
            ((ISoftKeyInfo)m_env216).HelpContext = 32082;
            ((ISoftKeyInfo)m_env216).Position = 1;
            ((ISoftKeyInfo)m_env216).DisabledClick = new EventHandler(this.OnButton_DisabledClick);

            //This is the OFF button to turn off the selected LISN.
            m_off = base.AddOneOfnSelectionKey(ImmediateActionStyle.OneShot, SoftpanelResources.LISNOFF);
            ((ISoftKeyInfo)m_off).Click = new EventHandler(this.OnSelectionClick);
            ((IOneOfNSelectionInfo)m_off).ButtonData = (Agilent.SA.Types.LISNType)LISNType.Off;
            ((ISoftKeyInfo)m_off).HelpContext = 32082;
            ((ISoftKeyInfo)m_off).Position = 2;
			((ISoftKeyInfo)m_off).DisabledClick = new EventHandler(this.OnButton_DisabledClick);

            //Establish a context to dynamically change the panel behavior.
            base.ActiveContext = new System.EventHandler(this.OnLISNTypeChanged);

            //Group the radio buttons that select between the LISN Types (ESH2Z5, ENV216, and Off).
            OneOfNInfoList oneOfNList = new OneOfNInfoList(m_esh2z5, m_env216, m_off);
            // The three keys form one exclusive group, so only one can show as selected;
            // OnLISNTypeChanged sets which one from the LISNType value.
            base.OneOfNInfoListCollection.Add(oneOfNList);
            //Establish event handling for data dependencies.
            AddEventInfo(_dataDictionary["LISNType"], OnLISNTypeChanged, "AfterValueChanged", true);
            // Protective earth, phase line and high-pass changes are made on the sub-panels, so
            // they are routed here as well to refresh the key states when those values change.
            AddEventInfo(_dataDictionary["LISNPEarth"], OnLISNTypeChanged, "AfterValueChanged", true);
            AddEventInfo(_dataDictionary["UserPortLine"], OnLISNTypeChanged, "AfterValueChanged", true);
            AddEventInfo(_dataDictionary["HighPassFilterMode"], OnLISNTypeChanged, "AfterValueChanged", true);

	  // Only the frequency scan measurement exposes the three stopped flags; subscribing to them
	  // under any other measurement could hit missing dictionary entries.
	  if (m_appView.CurrentMeasurement.Name == "FSCan")
            {
                base.AddEventInfo(_dataDictionary[NameStrings.IsScanStopped], OnScanSequenceStateChanged, "AfterValueChanged", true);
                base.AddEventInfo(_dataDictionary[NameStrings.IsFMStopped], OnScanSequenceStateChanged, "AfterValueChanged", true);
                base.AddEventInfo(_dataDictionary[NameStrings.IsRemeasStopped], OnScanSequenceStateChanged, "AfterValueChanged", true);
            }
            
            // The disturbance analyzer signals a running scan through its own start flag, so it
            // gets a separate handler instead of the three stopped flags.
            if (m_appView.CurrentMeasurement.Name == "DANalyzer")
            {
                base.AddEventInfo(_dataDictionary[Agilent.SA.Measurements.DisturbanceAnalyzer.NameStrings.m_isStart], OnClickScanStateChanged, "AfterValueChanged", true);
            }
        }

        /// <summary>
        /// A key stays usable only while the scan, the final measurement and the remeasure are all
        /// stopped; if any of them runs, all three keys lock and a press posts the advisory
        /// instead.
        /// </summary>
        private void OnScanSequenceStateChanged(object sender, EventArgs e)
        {
            // These casts assume the flags exist as booleans; a null here would throw on .Value
            // below, so this handler must only be wired when the measurement is FSCan.
            IBooleanParameter scanIsRemeasStopped = _dataDictionary[NameStrings.IsRemeasStopped] as IBooleanParameter;
            IBooleanParameter scanIsFMStopped = _dataDictionary[NameStrings.IsFMStopped] as IBooleanParameter;
            IBooleanParameter scanIsScanStopped = _dataDictionary[NameStrings.IsScanStopped] as IBooleanParameter;

            ((ISoftKeyInfo)m_esh2z5).Enabled = (scanIsFMStopped.Value && scanIsScanStopped.Value && scanIsRemeasStopped.Value);
            ((ISoftKeyInfo)m_env216).Enabled = (scanIsFMStopped.Value && scanIsScanStopped.Value && scanIsRemeasStopped.Value);
            ((ISoftKeyInfo)m_off).Enabled    = (scanIsFMStopped.Value && scanIsScanStopped.Value && scanIsRemeasStopped.Value);
        }
        //Update the menu button enablement when "Start"/"Stop" or 'Always' scan mode is selected
        private void OnClickScanStateChanged(object sender, EventArgs e)
        {
            IBooleanParameter isStart = _dataDictionary[Agilent.SA.Measurements.DisturbanceAnalyzer.NameStrings.m_isStart] as IBooleanParameter;

            // A missing start flag is treated as not started, which leaves the keys enabled.
            if (isStart != null && isStart.Value)
            {
                ((ISoftKeyInfo)m_esh2z5).Enabled = false;
                ((ISoftKeyInfo)m_env216).Enabled = false;
                ((ISoftKeyInfo)m_off).Enabled = false;
            }
            else
            {
                ((ISoftKeyInfo)m_esh2z5).Enabled = true;
                ((ISoftKeyInfo)m_env216).Enabled = true;
                ((ISoftKeyInfo)m_off).Enabled = true;
            }
        }
        /// <summary>
        /// Posted only when a locked key is pressed; every lock in this panel comes from a running
        /// measurement, so the message is always the same. Without a message service the press is
        /// silently ignored.
        /// </summary>
        private void OnButton_DisabledClick(object sender, EventArgs e)
        {
            ISAResourceManagerFactory factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            ISAResourceManager m_resources = factory.GetResourceManager("EMIReceiver");
            IMessageService srv = InstrumentServiceProvider.GetService<IMessageService>();
            if (srv != null)
            {
                srv.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
            }
        }

        /// <summary>
        /// Handles the event called when the LISN Type accessed from the data disctionary by the application changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data when the data dictionary is changed.</param>
        private void OnLISNTypeChanged(object sender, System.EventArgs e)
        {
            // All three keys are reset to normal first so that exactly one ends up shown as
            // selected; a LISNType value with no case below leaves none selected.
            IEnumParameter LISN_Type_Parameter = _dataDictionary.SafeGet<IEnumParameter>("LISNType");
            ((ISoftKeyInfo)m_esh2z5).KeyState = SoftKeyStates.AlwaysNormal;
            ((ISoftKeyInfo)m_env216).KeyState = SoftKeyStates.AlwaysNormal;
            ((ISoftKeyInfo)m_off).KeyState = SoftKeyStates.AlwaysNormal;
            switch ((Agilent.SA.Types.LISNType)LISN_Type_Parameter.Value)
            {
                case Agilent.SA.Types.LISNType.ESH2_Z5:
                // The biconical variant uses the same network as ESH2_Z5, so it lights the same
                // key.
                case Agilent.SA.Types.LISNType.ESH2_Z5_BiconicalEMC54704:
                    ((ISoftKeyInfo)m_esh2z5).KeyState = SoftKeyStates.DynamicSelected;
                    break;
                case Agilent.SA.Types.LISNType.ENV216:
                    ((ISoftKeyInfo)m_env216).KeyState = SoftKeyStates.DynamicSelected;
                    break;
                case Agilent.SA.Types.LISNType.Off:
                    ((ISoftKeyInfo)m_off).KeyState = SoftKeyStates.DynamicSelected;
                    break;
            }
        }

        /// <summary>
        /// Handles the event called when a LISN selection button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The Click arguements</param>
        private void OnSelectionClick(Object sender, EventArgs e)
        {
            // Clicks are matched against each key's live SoftKey; a sender that is not a SoftKey,
            // or a missing LISNType parameter, makes the click do nothing.
            SoftKey selKey = sender as SoftKey;           
            IEnumParameter LISN_Type_Parameter = _dataDictionary.SafeGet<IEnumParameter>("LISNType");
            if (selKey != null && LISN_Type_Parameter != null)
            {
                if (selKey == ((ISoftKeyInfo)m_esh2z5).SoftKey && (Agilent.SA.Types.LISNType)LISN_Type_Parameter.Value != Agilent.SA.Types.LISNType.ESH2_Z5_BiconicalEMC54704)
                {
                    // Writing LISNType raises AfterValueChanged, which runs OnLISNTypeChanged and
                    // moves the selected highlight. The biconical variant, already shown on this
                    // key, is kept.
                    LISN_Type_Parameter.Value = Agilent.SA.Types.LISNType.ESH2_Z5;
                }
                if (selKey == ((ISoftKeyInfo)m_env216).SoftKey)
                {
                    LISN_Type_Parameter.Value = Agilent.SA.Types.LISNType.ENV216;
                }
                if (selKey == ((ISoftKeyInfo)m_off).SoftKey)
                {
                    LISN_Type_Parameter.Value = Agilent.SA.Types.LISNType.Off;
                }
            }
        }
    }
}
