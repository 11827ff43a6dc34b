/*
 * Builds the meter control soft-key panel for the EMI receiver. It offers a branch to the
 * per-meter panel, a dwell-time active function bound to the MeasTime parameter, a peak hold time
 * branch, a reset peak hold action and an autorange/preamp branch. It also adds two optional
 * coupling keys, which appear only when their boolean parameters exist in the data dictionary. The
 * constructor subscribes to changes of the max hold type, auto range and auto preamp parameters,
 * so the handlers rewrite the peak hold readback and the autorange indirect text whenever those
 * values change.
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
    /// This definies bargraphControl panel.
    /// </summary>
    public class BarGraphCtrlPanelInfo : SoftPanelInfo
	{
		private IBranchSoftKeyInfo m_bargraph;
		private IActiveFunctionSoftKeyInfo m_measTime;
		private IOneOfNMenuSoftKeyInfo m_maxHoldTime;
		private IImmediateActionSoftKeyInfo m_resetMaxHold;
		private IBranchSoftKeyInfo m_autoRange;
		/// <summary>
		/// These two stay null when the matching coupling parameter is absent from the data
		/// dictionary.
		/// </summary>
		private IRotarySoftKeyInfo m_coupleMetersToSignal;
		private IRotarySoftKeyInfo m_coupleMetersToMarker;
        private ISAResourceManager m_resources;
        ISAResourceManagerFactory factory;
		/// <summary>
		///  BarGraphCtrlPanelInfo
		/// </summary>
        /// <param name="data">IDataDictionary</param>
        public BarGraphCtrlPanelInfo(IDataDictionary data)
			: base(data)
		{
            // The resource manager obtained here is used later by OnButton_DisabledClick to look
            // up its advisory message.
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
			// the default resource manager (EMIReceiver) must be set before any catalog is accessed
			m_resources = factory.GetResourceManager("EMIReceiver");
			
			// values for the panel object itself
			this.Name = "BarGraphCtrlPanelInfo";
			this.Title = SoftpanelResources.MetersCtrlTitle;
			this.HelpContext = 32027;
			
			// Initialize Softkols
			m_bargraph = AddBranchKey(BranchStyle.Normal, SoftpanelResources.Meters, null, null);
            // Position gives each key its slot; this panel fills slots 0 to 6 in the order the
            // keys are created.
            m_bargraph.Position = 0;
            m_bargraph.HelpContext = 32028;
            // Pressing this key opens a BarGraphPanelInfo, the per-meter panel.
            m_bargraph.BranchContext = new SoftPanelActivationInfo(typeof(BarGraphPanelInfo));

			m_measTime = AddActiveFunctionKey(ActiveFunctionStyle.TimeList, SoftpanelResources.DwellTime);
			m_measTime.SetMultilineSupplemental(SoftpanelResources.PerPointInBracket);
			// The as cast yields null if the MeasTime entry is not an ITimeParameter.
			m_measTime.SelectedDataParameter = _dataDictionary[Names.MeasTime] as ITimeParameter;
			m_measTime.KeyState = SoftKeyStates.Normal;
			// A press on the key while it is disabled posts the measurement-running advisory
			// instead of editing the time.
			m_measTime.DisabledClick = new EventHandler(OnButton_DisabledClick);
            m_measTime.HelpContext = 32034;
            m_measTime.Position = 1;

			// This key comes from the factory rather than an Add helper, so it only joins the
			// panel through the Add call after it is configured.
			m_maxHoldTime = SoftKeyInfoFactory.CreateInstance(m_maxHoldTime);
			m_maxHoldTime.ButtonStyle = OneOfNBranchStyle.HalfHeightWideRight;
			m_maxHoldTime.SetMultilineLabels(SoftpanelResources.PeakHoldTime);
			m_maxHoldTime.KeyState = SoftKeyStates.Normal;
            m_maxHoldTime.Position = 2;
            m_maxHoldTime.HelpContext = 32035;
            m_maxHoldTime.BranchContext = new SoftPanelActivationInfo(typeof(MaxHoldPanelInfo));
			Add(m_maxHoldTime);

			m_resetMaxHold = AddImmediateActionKey(ImmediateActionStyle.Default, SoftpanelResources.ResetPeakHold);
            m_resetMaxHold.Position = 3;
			m_resetMaxHold.HelpContext = 32039;
			// The click invokes whatever callback the dictionary's ResetMaxHoldTime action holds;
			// the key itself keeps no state.
			m_resetMaxHold.Click = new EventHandler(OnResetMaxHoldClick);
            
			// The IndirectText of this key is written only by UpdateIndirectText.
			m_autoRange = AddBranchKey(BranchStyle.AutorangePreamp, SoftpanelResources.Autorange, null, null);
			m_autoRange.HelpContext = 32058;
			m_autoRange.Position = 4;
			m_autoRange.BranchContext = new SoftPanelActivationInfo(typeof(AutoRangePanelInfo));
            
            // SafeGet returns null here when the parameter is missing, and then no key is built
            // and slot 5 stays empty.
            if (_dataDictionary.SafeGet<IBooleanParameter>("Emi Couple Meters To Selected Signal") != null)
			{
				m_coupleMetersToSignal = AddRotaryKey(RotaryStyle.ElementList, SoftpanelResources.CoupleMetersToSignalList);
				m_coupleMetersToSignal.Position = 5;
				m_coupleMetersToSignal.HelpContext = 32075;
				m_coupleMetersToSignal.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>("Emi Couple Meters To Selected Signal");
				// Selecting On writes true to the bound parameter and Off writes false.
				m_coupleMetersToSignal.AddElement(SoftpanelResources.On, true);
				m_coupleMetersToSignal.AddElement(SoftpanelResources.Off, false);
			}

			if (_dataDictionary.SafeGet<IBooleanParameter>("Emi Couple Meters To Selected Marker") != null)
			{
				m_coupleMetersToMarker = AddRotaryKey(RotaryStyle.ElementList, SoftpanelResources.CoupleMetersToMarker);
				m_coupleMetersToMarker.Position = 6;
				m_coupleMetersToMarker.HelpContext = 32080;
				m_coupleMetersToMarker.SelectedBooleanParameter = _dataDictionary.SafeGet<IBooleanParameter>("Emi Couple Meters To Selected Marker");
				m_coupleMetersToMarker.AddElement(SoftpanelResources.On, true);
				m_coupleMetersToMarker.AddElement(SoftpanelResources.Off, false);
			}
			
			// Readback1 of the peak hold key and IndirectText of the autorange key are set only by
			// these handlers, so without these subscriptions the labels would not follow parameter
			// changes.
			AddEventInfo(_dataDictionary[Names.MaxHoldTimeType], new EventHandler(OnMaxHoldTypeChanged), "AfterValueChanged", true);
			AddEventInfo(_dataDictionary[Names.AutoRange], new EventHandler(AutoRange_ValueChanged), "AfterValueChanged", true);
			AddEventInfo(_dataDictionary[Names.AutoPreamp], new EventHandler(AutoPreamp_ValueChanged), "AfterValueChanged", true);

			// Dwell time is the value the knob and keypad edit when this panel is shown.
			this.ActiveFunction = m_measTime;
		}
		
		private void OnButton_DisabledClick(object sender, EventArgs e)
		{
			// If no message service is registered, the press does nothing.
			IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
            if (msgService != null)
            {
                msgService.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
            }
		}

		private void OnResetMaxHoldClick(object sender, EventArgs e)
		{
			// The null checks skip the reset when the action or its delegate is missing;
			// DynamicInvoke passes no arguments, so the delegate must take none.
			ImmediateAction action = _dataDictionary.SafeGet<ImmediateAction>(Names.ResetMaxHoldTime);
			if(action != null && action.CallbackDelegate != null)
			{
				action.CallbackDelegate.DynamicInvoke();
			}
		}

		/// <summary>
		/// In order for the MaxHold ImmediateAction's readback to update, the function/state must
		/// be re-assigned.
		/// </summary>
		private void OnMaxHoldTypeChanged(object sender, EventArgs e)
		{
			// When the type is Preset the readback shows the enum name Preset; for any other type
			// it shows the MaxHoldTime parameter as text.
			m_maxHoldTime.Readback1 = ((MaxHoldTimeType)_dataDictionary.SafeGet<IEnumParameter>(Names.MaxHoldTimeType).Value == MaxHoldTimeType.Preset) ?
				MaxHoldTimeType.Preset.ToString() : _dataDictionary.SafeGet<ITimeParameter>(Names.MaxHoldTime).ToString();
		}

		private void AutoRange_ValueChanged(object sender, EventArgs e)
		{
			// Both handlers share UpdateIndirectText because the text always shows range and
			// preamp together.
			UpdateIndirectText();
		}

		private void AutoPreamp_ValueChanged(object sender, EventArgs e)
		{
			UpdateIndirectText();
		}

		private void UpdateIndirectText()
		{
			IBooleanParameter rangeParam = _dataDictionary.SafeGet<IBooleanParameter>(Names.AutoRange);
			IBooleanParameter preampParam = _dataDictionary.SafeGet<IBooleanParameter>(Names.AutoPreamp);
			string range = rangeParam.Value ? SoftpanelResources.On : SoftpanelResources.Off;
			string preamp = preampParam.Value ? SoftpanelResources.On : SoftpanelResources.Off;
			// For example, with auto range on and preamp off, and resources that read On and Off,
			// the text is "[Rng:On , Pre:Off]".
			m_autoRange.IndirectText = "[Rng:" + range + " , Pre:" + preamp + "]";
		}
	}
}
