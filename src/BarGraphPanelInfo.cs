/*
 * Builds the per-meter soft-key panel, in which every key refers to the meter chosen by the
 * 1-based SelectedBargraph parameter. The meter is picked through a one-of-N selection panel with
 * three choices. The limit key is bound to the chosen meter's element of the limit amplitude and
 * limit display arrays. When the selection changes, OnSelectedBargraphNumberChanged rebinds the
 * limit key and calls UpdateContext. UpdateContext rebinds the meter on/off key and refreshes the
 * detector and limit-line texts. Changes to any of the three use-limit-line elements also call
 * UpdateContext. The use-limit-line key is disabled in the SCHart, APD and DANalyzer measurements,
 * and a press on it then posts an advisory instead.
 */
namespace Agilent.SA.EMIReceiver
{
    using System;
    
    using Agilent.SA.AppCommon;
    using Agilent.SA.Application;
    using Agilent.SA.Application.ResourceCatalog;
    using Agilent.SA.Application.ResourceCatalog.AmpTools;
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Types;
    using Keysight.SA.Data;

    /// <summary>
    /// This definies bargraph panel.
    /// </summary>
    public class BarGraphPanelInfo : SoftPanelInfo
	{
        private IOneOfNBranchSoftKeyInfo m_selectedBargraph;
        private IBranchSoftKeyInfo m_detector;
        private IRotarySoftKeyInfo m_bargraphState;
        private IActiveFunctionSoftKeyInfo m_limit;
        private IBranchSoftKeyInfo m_useLimitLine;
        private ISAResourceManager m_resources;
        /// <summary>
        /// This holds a 1-based meter number while the per-meter arrays are 0-based, so every
        /// lookup subtracts one.
        /// </summary>
        private IIntParameter m_selectedBargraphNumber;
		/// <summary>
		/// These are indexed by meter number minus one; the limit key is rebound to their elements
		/// whenever the selection changes.
		/// </summary>
		private IBooleanParameterArray m_limitDisplay;
		private IAmplitudeParameterArray m_limitAmplitude;
        ISAResourceManagerFactory factory;
		/// <summary>
		/// BarGraphPanelInfo
		/// </summary>
        /// <param name="data">IDataDictionary</param>
        public BarGraphPanelInfo(IDataDictionary data)
			: base(data)
		{
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            // the default resource manager (EMIReceiver) must be set before any catalog is accessed
            m_resources = factory.GetResourceManager("EMIReceiver");
			

			// values for the panel object itself
			this.Name = "BarGraphPanelInfo";
			this.Title = SoftpanelResources.MetersTitle;
			this.HelpContext = 32028;

			// initialize the parameters for this panel control
			m_selectedBargraphNumber = _dataDictionary.SafeGet<IIntParameter>(Names.SelectedBargraph);
			m_limitDisplay = _dataDictionary.SafeGet<IBooleanParameterArray>(Names.BargraphLimitDisplay);
			m_limitAmplitude = _dataDictionary.SafeGet<IAmplitudeParameterArray>(Names.BargraphLimitAmplitude);
			// Initialize Softkols
			m_selectedBargraph = AddOneOfNBranchKey(OneOfNBranchStyle.Default, SoftpanelResources.SelectMeter, null, null, null);
			// The selection panel gets the dictionary, the value 3, its title, the label, a help
			// context and the SelectedBargraph parameter.
			m_selectedBargraph.BranchContext = new SoftPanelActivationInfo(typeof(OneOfNSelectPanelInfo), _dataDictionary, 3, SoftpanelResources.SelectMeterTitle, SoftpanelResources.Meter, 32029, _dataDictionary.SafeGet<IIntParameter>(Names.SelectedBargraph));
            m_selectedBargraph.Position = 0;
            m_selectedBargraph.HelpContext = 32029;

			// The boolean this key edits is attached in UpdateContext, not here, because it
			// depends on the selected meter.
			m_bargraphState = AddRotaryKey(RotaryStyle.Binary, SoftpanelResources.Meter);
			m_bargraphState.AddElement(SoftpanelResources.On, true);
			m_bargraphState.AddElement(SoftpanelResources.Off, false);
			m_bargraphState.KeyState = SoftKeyStates.Normal;
			m_bargraphState.HelpContext = 32030;
            m_bargraphState.Position = 1;
			m_bargraphState.DisabledClick = new EventHandler(OnButton_DisabledClick);
			
			// SupplementalText2 of this key is filled in UpdateContext from the selected meter's
			// detector.
			m_detector = AddBranchKey(BranchStyle.Sticky, SoftpanelResources.Detector, null, null);
			m_detector.BranchContext = new SoftPanelActivationInfo(typeof(BargraphDetTypePanelInfo));
			m_detector.SetMultilineSupplemental(SoftpanelResources.MetersInBracket);
			m_detector.Name = "m_detector";
			m_detector.HelpContext = 32031;
            m_detector.Position = 2;
			m_detector.DisabledClick = new EventHandler(OnButton_DisabledClick);

			m_limit = AddActiveFunctionKey(ActiveFunctionStyle.Normal, SoftpanelResources.Limit);
			// For example, with meter 2 selected, the key binds element 1 of both the amplitude
			// and the display arrays.
			m_limit.SelectedDataParameter = m_limitAmplitude[m_selectedBargraphNumber.Value - 1];
			m_limit.SelectedBooleanParameter = m_limitDisplay[m_selectedBargraphNumber.Value - 1];
			m_limit.KeyState = SoftKeyStates.Normal;
			m_limit.HelpContext = 32033;
			// Binary texts label the two states of the bound display boolean.
			m_limit.BinaryLeftText = SoftpanelResources.On;
			m_limit.BinaryRightText = SoftpanelResources.Off;
            m_limit.Position = 4;

            {
                // A press on this key while it is disabled runs UseLimitLine_DisableClick, which
                // posts the common limit-line-disabled message.
                m_useLimitLine = AddBranchKey(BranchStyle.EnumParam, SoftpanelResources.UseLimitLine, null, null);
                m_useLimitLine.BranchContext = new SoftPanelActivationInfo(typeof(UseLimitLinePanelInfo));
                m_useLimitLine.HelpContext = 32088;
                m_useLimitLine.Position = 5;
                m_useLimitLine.DisabledClick = new System.EventHandler(UseLimitLine_DisableClick);

                // the limit line can't be changed in these measurements
                IApplicationContainer appContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
                if ( appContainer != null )
                {
                    Agilent.SA.Application.IApplication curApp = appContainer.CurrentApplication as Agilent.SA.Application.IApplication;
                    if ( curApp != null )
                    {
                        // Measurement names are compared exactly; any other measurement leaves the
                        // key enabled.
                        if ( curApp.CurrentMeasurement.Name == "SCHart" || curApp.CurrentMeasurement.Name == "APD" || curApp.CurrentMeasurement.Name == "DANalyzer" )
                        {
                            m_useLimitLine.Enabled = false;
                        }
                    }
                }
            }
			// The limit amplitude is the value the knob and keypad edit when this panel is shown.
			this.ActiveFunction = m_limit;

			// A change of meter selection rebinds the limit key and refreshes the texts of the
			// other keys.
			AddEventInfo(_dataDictionary[Names.SelectedBargraph], 
				new EventHandler(OnSelectedBargraphNumberChanged), "AfterValueChanged", true);

            IEnumParameterArray useLimitLine = _dataDictionary.SafeGet<IEnumParameterArray>(Names.UseLimitLine);
			// One subscription is made for each of elements 0 to 2, so a change to any meter's
			// use-limit-line value refreshes the texts of the shown meter.
			for (int i = 0; i < 3; i++)
				AddEventInfo(useLimitLine[i], new EventHandler(UseLimitLineChanged), "AfterValueChanged", true);
		}

		private void OnButton_DisabledClick(object sender, EventArgs e)
		{
			IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
			if (msgService != null)
			{
                msgService.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
			}
		}

		private void UseLimitLine_DisableClick(object sender, EventArgs e)
		{
			IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
			if (msgService != null)
			{
				msgService.PostAdvisoryMsg(ApplicationResourceHelper.GetMessage(ResourceCatalog.files.Common.CommonResources.MsgUseLimitLineDisabled));
			}
		}

		private void UpdateContext()
		{
			// If the entry is not an IIntParameter, the whole refresh is skipped.
			IIntParameter param = _dataDictionary[Names.SelectedBargraph] as IIntParameter;
            if ( param != null )
			{
				// Binding the branch key to the selection parameter lets its readback show the
				// current meter.
				m_selectedBargraph.SelectedDataParameter = param;
				int selectedBargraph = param.Value - 1;

				IBooleanParameterArray bargraphStates = _dataDictionary[Names.BargraphState] as IBooleanParameterArray;
				if(bargraphStates != null)
				{
					m_bargraphState.SelectedBooleanParameter = bargraphStates[selectedBargraph];
				}

				IEnumParameterArray detVals = _dataDictionary[Names.BargraphDetector] as IEnumParameterArray;
                if ( detVals != null )
				{
                    // The two averaging detectors get fixed labels; for example,
                    // PostDetectionAverage shows "EMI Average", while any other detector shows the
                    // parameter's own text.
                    switch ( (Detector)detVals[selectedBargraph].Value )
                    {
                        case Detector.PostDetectionAverage:
                            m_detector.SupplementalText2 = "EMI Average";
                            break;
                        case Detector.PreDetectionAverage:
                            m_detector.SupplementalText2 = "RMS Average";
                            break;
                        default:
                            m_detector.SupplementalText2 = detVals[selectedBargraph].ToString();
                            break;
                    }
				}

                IEnumParameterArray useLimitLine = _dataDictionary.SafeGet<IEnumParameterArray>(Names.UseLimitLine);
				if(useLimitLine != null)
				{
					// The text shows only the selected meter's use-limit-line value, although all
					// three elements trigger this refresh.
					m_useLimitLine.SupplementalText = useLimitLine[selectedBargraph].ToString();
				}
			}
		}

		private void OnSelectedBargraphNumberChanged(object sender, EventArgs e)
		{
			// The limit key is rebound here because UpdateContext does not touch it.
			m_limit.SelectedBooleanParameter = m_limitDisplay[m_selectedBargraphNumber.Value - 1];
			m_limit.SelectedDataParameter = m_limitAmplitude[m_selectedBargraphNumber.Value - 1];
			UpdateContext();

		}

		private void UseLimitLineChanged(object sender, EventArgs e)
		{
			UpdateContext();
		}
	}
}
