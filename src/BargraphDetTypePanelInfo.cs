using System;
using System.Windows.Forms;

using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.InstConfInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Agilent.SA.MeasPresentation;

namespace Agilent.SA.EMIReceiver
{
	/// <summary>
	/// Adds Softpanel info for detector type.
	/// </summary>
	public partial class BargraphDetTypePanelInfo : SoftPanelInfo
	{
		//Declaration of variables
		IOneOfNSelectionSoftKeyInfo m_peak;
		IOneOfNSelectionSoftKeyInfo m_quasiPeak;
		IOneOfNSelectionSoftKeyInfo m_emiAvg;
		IOneOfNSelectionSoftKeyInfo m_rmsAvg;
		IOneOfNSelectionSoftKeyInfo m_avg;
		IOneOfNSelectionSoftKeyInfo m_negPeak;

		IIntParameter m_selectedMeter;
        #region Internetalisation Support
        // Application
        ISAResourceManager m_resources;
        ISAResourceManagerFactory factory;
        #endregion

        /// <summary>
        /// Constructor of the Bargraph Detector Type Panel info.
        /// The parameters are defined with their default values and 
        /// the COMMANDs are initialised.
        /// </summary>
        /// <param name="data"><see cref= "IDataDictionary">data</see></param>
        public BargraphDetTypePanelInfo(IDataDictionary data)
            : base(data)
        {
            m_selectedMeter = _dataDictionary.SafeGet<IIntParameter>(Names.SelectedBargraph);
            factory = InstrumentServiceProvider.GetService<ISAResourceManagerFactory>();
            m_resources = factory.GetResourceManager("EMIReceiver");
            Name = "BargraphDetTypePanelInfo";
            Title = SoftpanelResources.Detector;
            HelpContext = 32031;

			m_peak = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.Peak);
			m_peak.ButtonData =Detector.Peak;
			m_peak.Position = 0;                        
			m_peak.Click += new EventHandler(OnClick);

			m_quasiPeak = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.QuasiPeak);
			m_quasiPeak.ButtonData = Detector.QuasiPeak;
			m_quasiPeak.Position = 1;            
			m_quasiPeak.Click += new EventHandler(OnClick);
			m_quasiPeak.DisabledClick += new EventHandler(OnDisabledClick);

			m_emiAvg = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.EMIAverage);			
			m_emiAvg.ButtonStyle = ImmediateActionStyle.Off;
			m_emiAvg.ButtonData = Detector.Emiav;
			m_emiAvg.Position = 2;            
			m_emiAvg.Click += new EventHandler(OnClick);
			m_emiAvg.DisabledClick += new EventHandler(OnDisabledClick);

			m_rmsAvg = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.RMSAverage);
			m_rmsAvg.ButtonData =Detector.Rmsavg;
			m_rmsAvg.Position = 3;            
			m_rmsAvg.Click += new EventHandler(OnClick);
			m_rmsAvg.DisabledClick += new EventHandler(OnDisabledClick);

			m_avg = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.Average);
			m_avg.ButtonData = Detector.Average;
			m_avg.Position = 4;            
			m_avg.Click += new EventHandler(OnClick);
			m_avg.DisabledClick += new EventHandler(OnDisabledClick);

			m_negPeak = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.NegativePeak);
			m_negPeak.ButtonData = Detector.PeakNegative;
			m_negPeak.Position = 5;            
			m_negPeak.Click += new EventHandler(OnClick);              

			ActiveContext += new EventHandler(OnActiveContext);

            // The keys and the bound parameter must list detectors in the same set; a detector
            // value with no key here leaves no key selected.
            OneOfNInfoList m_oneOfNSelectionKeys = new OneOfNInfoList(new IOneOfNSelectionInfo[] { m_peak, m_quasiPeak, m_emiAvg, m_rmsAvg, m_avg, m_negPeak });
            IEnumParameterArray m_enumDetectorArray = _dataDictionary.SafeGet<IEnumParameterArray>(Names.BargraphDetector);
            // SelectedBargraph is one-based, so meter 1 binds element 0 of the detector array; a
            // value of 0 or past the array end would fail here. OnActiveContext binds the keys
            // again to the meter now selected.
            m_oneOfNSelectionKeys.BindParameter = m_enumDetectorArray[m_selectedMeter.Value - 1];
            OneOfNInfoListCollection.Add(m_oneOfNSelectionKeys);

            IBooleanParameterArray m_boolBargraphArray = _dataDictionary.SafeGet<IBooleanParameterArray>(Names.BargraphState);

			// Changing the selected meter or turning any of the three meters on or off reruns
			// OnActiveContext, so greying follows the meter now in view.
			AddEventInfo(_dataDictionary[Names.SelectedBargraph], new EventHandler(OnActiveContext), "AfterValueChanged", true);

            // Only the first three bargraph states are watched; a fourth meter would need its own
            // event here.
            for (int i = 0; i < 3; i++)
            {
                AddEventInfo(m_boolBargraphArray[i], new EventHandler(OnActiveContext), "AfterValueChanged", true);
            }
		}//End of Constructor

		/// <summary>
		/// Performs actions when active context event is raised.
		/// </summary>
		/// <param name="sender">Specified the object raising the event.</param>
		/// <param name="e">Specified the event arguments.</param>
		private void OnActiveContext(object sender, EventArgs e)
		{
            IEnumParameterArray m_enumDetectorArray = _dataDictionary.SafeGet<IEnumParameterArray>(Names.BargraphDetector);
            OneOfNInfoListCollection[0].BindParameter = m_enumDetectorArray[m_selectedMeter.Value - 1];

			// Each key is first re-enabled unless it holds the meter's current detector, then
			// greyed below if the detector is not allowed, so a key disabled for an earlier meter
			// does not stay disabled.
			if((Detector)m_enumDetectorArray[m_selectedMeter.Value - 1].Value != Detector.QuasiPeak)
			{
				m_quasiPeak.UserEnabled = true;
				m_quasiPeak.Enabled = true;
				m_quasiPeak.KeyState = SoftKeyStates.Normal;
			}

			if((Detector)m_enumDetectorArray[m_selectedMeter.Value - 1].Value != Detector.Emiav)
			{
				m_emiAvg.UserEnabled = true;
				m_emiAvg.Enabled = true;
				m_emiAvg.KeyState = SoftKeyStates.Normal;
			}

			if((Detector)m_enumDetectorArray[m_selectedMeter.Value - 1].Value != Detector.Rmsavg)
			{
				m_rmsAvg.UserEnabled = true;
				m_rmsAvg.Enabled = true;
				m_rmsAvg.KeyState = SoftKeyStates.Normal;
			}

			if((Detector)m_enumDetectorArray[m_selectedMeter.Value - 1].Value != Detector.Average)
			{
				m_avg.UserEnabled = true;
				m_avg.Enabled = true;
				m_avg.KeyState = SoftKeyStates.Normal;
			}

			// Greying runs after re-enabling so that a disallowed detector always ends disabled.
			// Peak and negative peak are never greyed.
			GrayoutKey(m_quasiPeak, m_enumDetectorArray[m_selectedMeter.Value - 1].GetEnumMemberInfo(Detector.QuasiPeak).Enabled);
			GrayoutKey(m_emiAvg, m_enumDetectorArray[m_selectedMeter.Value - 1].GetEnumMemberInfo(Detector.Emiav).Enabled);
			GrayoutKey(m_rmsAvg, m_enumDetectorArray[m_selectedMeter.Value - 1].GetEnumMemberInfo(Detector.Rmsavg).Enabled);
			GrayoutKey(m_avg, m_enumDetectorArray[m_selectedMeter.Value - 1].GetEnumMemberInfo(Detector.Average).Enabled);

		}//End of OnActiveContext


		/// <summary>
		/// Disables the given key when its detector is not allowed.
		/// </summary>
		/// <param name="key">Specifies the key to change its state.</param>
		/// <param name="state">Specifies the new state.</param>
		private void GrayoutKey(IOneOfNSelectionSoftKeyInfo key, bool state)
		{
			// A true state leaves the key as it is; enabling is done by OnActiveContext, not here.
			if(!state)
			{
				key.Enabled = false;
				key.KeyState = SoftKeyStates.Disabled;
			}

		}//End of GrayoutKey

		/// <summary>
		/// A greyed detector key posts the measurement-running advisory, as the other meter keys do.
		/// </summary>
		private void OnDisabledClick(object sender, EventArgs e)
		{
			IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
			if (msgService != null)
			{
				msgService.PostAdvisoryMsg(m_resources.GetMessage("EMIReceiver.MeasurementRunning"));
			}
		}

		/// <summary>
		/// Performs actions when the soft panel is clicked.
		/// </summary>
		/// <param name="sender">Specified the Soft panel raising the event.</param>
		/// <param name="e">Specified the event arguments.</param>
		private void OnClick(object sender, EventArgs e)
		{
			// Any choice returns to the previous menu at once. Greyed keys raise DisabledClick
			// instead, so they never reach this.
			Previous();
		}

	}//End of Class BargraphDetTypePanelInfo

}//End of namespace Agilent.SA.EMIReceiver
