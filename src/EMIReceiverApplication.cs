using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using Agilent.SA.Application;
using Agilent.SA.Application.Controls;

using Keysight.SA.Data;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.StripChart;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Measurements.IFMonitorSpectrum;
using Agilent.SA.Measurements.DisturbanceAnalyzer;
using Agilent.SA.Measurements.Apd;
using Agilent.SA.Utils;
using Agilent.SA.InstInterfaces;

using IDataObject = Keysight.SA.Data.IDataObject;

namespace Agilent.SA.EMIReceiver
{
	/// <summary>
	/// Correction file serializer whose import folder depends on the "Emi Import Amptd Corr Def
	/// Directory" enum parameter.
	/// </summary>
	public class EmiCorrectionDataSerializer : CorrectionDataSerializer
	{
		private IApplication m_app ;
		public EmiCorrectionDataSerializer (IApplication app)
		{
			m_app = app ;
		}

		public override string FolderDirectory {
			get {
				// SafeGet is used with the parameter name exactly as registered in the data
				// dictionary; the name must match that entry.
				IEnumParameter dir = ((IDataContainer)m_app).DataDictionary.SafeGet<IEnumParameter>("Emi Import Amptd Corr Def Directory") ;
				// Only the EmcLimits choice redirects to the EMC Limits and Ampcor\Ampcor
				// subfolder of the personal folder; any other value falls back to the base class
				// folder.
				if ((DefaultDirectory)((IDataObject)dir).Value == DefaultDirectory.EmcLimits)	// Ampcor directory moved to different folder, use Environment.SpecialFolderOption.None 
				{
					// SpecialFolderOption.None returns the path without checking or creating the
					// folder.
					string personalPath = SaveRecallHelper.GetPersonalFolder(Environment.SpecialFolderOption.None);
					return Path.Combine(personalPath, "EMC Limits and Ampcor\\Ampcor");
				}
				return base.FolderDirectory;
			}
		}

		public override string LastFilePath {
			get {
				return base.LastFilePath ;
			}
			// Assignments are discarded, so reads always come from the base class value and never
			// from a value set here.
			set {
			}
		}
	}

	/// <summary>
	/// The EmiView is a Spectrum Analyzer application view.
	/// It registers for all the events for an analyzer view.  
	/// Conventional analyzer behavior for those events should be provided in the base class.
	/// Additional application specific beahvior should be added in overrides
	/// of those event methods.
	/// </summary>
	public class EMIReceiverView: ApplicationView
	{
        #region Fields

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor, Disposer

        /// <summary>
		/// Constructor. Normally a controls user only needs to pass along
		/// parameters named theStyle and theApp into the base class and then
		/// immediately calls InitializeComponent()
		/// </summary>
		public EMIReceiverView(InstrumentStyle theStyle, IApplication theApp ): base( theStyle, theApp )
		{
			InitializeComponent();

			// The save and recall panels are registered before the measurement views are created.
			CreateImportExportPanel() ;
			CreateMeasurementDisplay() ;
		}

		/// <summary>
		/// Dispose( bool disposing ) is a widely accepted pattern for implementing unmanaged instance cleanup
		/// in a class that uses unmanaged resources, and additionally uses managed resources with their own Dispose methods.
		/// Dispose( bool disposing ) executes in two distinct scenarios.
		/// If disposing equals True, the method has been called directly or indirectly by a user's
		/// code. Managed and unmanaged resources can be disposed.
		/// If disposing equals False, the method has been called by the runtime from inside the finalizer
		/// and you should not reference other objects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				// Base class can handle the disposal of the instance variables.
			}

			// Don't forget to chain up.
			// Base class disposal also should implement the unmanaged resource finalization.
			base.Dispose( disposing );
		}

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        #region Overrides of ApplicationView

        ///This method is part of the ApplicationView framework;  
        protected override void SwapMeasurementDisplays()
        {
            base.SwapMeasurementDisplays();

            // The base swap runs first so CurrentMeasurement already refers to the newly shown
            // measurement when the trace annotation key state is chosen.
            IEnumParameter eparam = DataDictionary["TraceAnnotSupport"] as IEnumParameter;
            // Trace annotation is turned off for frequency scan and monitor, and turned on for
            // every other measurement.
            if (this.Application.CurrentMeasurement == this.Application.GetMeasurement("FSCan") ||
                this.Application.CurrentMeasurement == this.Application.GetMeasurement("MONitor"))
            {
                ((IDataObject)eparam).Value = KeyState.Permanent_OFF;
            }
            else
            {
                ((IDataObject)eparam).Value = KeyState.Permanent_ON;
            }
        }


        /// <summary>
        /// Sets the view context to show the Mode Setup panel
        /// </summary>
        protected override void ProcessModeSetup()
        {
            // The frequency scan measurement is always passed to the mode setup panel, whichever
            // measurement is active.
            PanelBase.SetContext(new SoftPanelActivationInfo(typeof(EmiModeSetupPanelInfo), new object[] { _application, ActiveMeasurementView, Application.GetMeasurement("FSCan") }));
        }

        public override void ShowSave()
        {
            ISaveRecallService saveRecall = InstrumentServiceProvider.GetService<ISaveRecallService>();

            String imageFilename = saveRecall.ScreenImageTempFilePath;
            // The screen image is captured before the save panel opens, so the saved image shows
            // the measurement display rather than the panel itself.
            saveRecall.DoSaveScreenImageToFile(ref imageFilename, true, false);     // all areas of the display image
            PanelBase.SetContext(new SoftPanelActivationInfo(typeof(EmiSavePanelInfo), new object[] { _application, _currentMeasView }));
        }

        public override void ShowRecall()
        {
            PanelBase.SetContext(new SoftPanelActivationInfo(typeof(EmiRecallPanelInfo), new object[] { _application }));
        }

        /// <summary>
        /// Help topic numbers are chosen by measurement name; names without a match fall through to
        /// the base class topic.
        /// </summary>
        public override int SingleHelpContext
        {
            get
            {
                if (Application.CurrentMeasurement.Name == "FSCan") return 33028;
                if (Application.CurrentMeasurement.Name == "DANalyzer") return 47087;
                return base.SingleHelpContext;

            }
        }
        public override int ContinuousHelpContext
        {
            get
            {
                if (Application.CurrentMeasurement.Name == "FSCan") return 33039;
                if (Application.CurrentMeasurement.Name == "DANalyzer") return 47006;
                return base.ContinuousHelpContext;
            }
        }
        /// <summary>
        /// Only the frequency scan has its own restart topic; disturbance analyzer uses the base
        /// topic here.
        /// </summary>
        public override int RestartHelpContext
        {
            get
            {
                if (Application.CurrentMeasurement.Name == "FSCan") return 33040;
                return base.RestartHelpContext;
            }
        }

        /// <summary>
        /// The Help files contains the online help for the Application.
        /// </summary>
        public int ModeSetupHelpContext
        {
            get
            {
                return 32021;
            }
        }

        /// <summary>
        /// Registration is keyed by the application name, so save and recall in this mode open the
        /// EMI panels instead of the default ones.
        /// </summary>
        private void CreateImportExportPanel()
        {
            // Import export panel is created by default by base class. Register emi specific panels.
            ISaveRecallUI saveRecallUI = (ISaveRecallUI)InstrumentServiceProvider.GetService<ISaveRecallService>();

            saveRecallUI.Register(SaveRecallPanelType.Save, _application.Name,
                                        new SoftPanelActivationInfo(typeof(EmiSavePanelInfo)));
            saveRecallUI.Register(SaveRecallPanelType.Recall, _application.Name,
                                        new SoftPanelActivationInfo(typeof(EmiRecallPanelInfo)));

        }

        /// <summary>
        /// Each measurement gets its own view container; a measurement this application does not
        /// provide returns null and gets no view.
        /// </summary>
        private void CreateMeasurementDisplay()
        {
            // Without an application there are no measurements to look up, so no views are added.
            if (Application == null)
                return;
            // create inline measurement display control
            IMeasurement currMeas;
            currMeas = this.Application.GetMeasurement("FSCan");
            if (currMeas != null) AddView(currMeas, typeof(FreqScanViewContainer), null);

            currMeas = this.Application.GetMeasurement("SCHart");
            if (currMeas != null) AddView(currMeas, typeof(StripChartViewContainer), null);

            currMeas = this.Application.GetMeasurement("DANalyzer");
            if (currMeas != null) AddView(currMeas, typeof(DanViewContainer), null);

            currMeas = this.Application.GetMeasurement("APD");
            if (currMeas != null) AddView(currMeas, typeof(ApdViewContainer), null);

            currMeas = this.Application.GetMeasurement("MONitor");
            if (currMeas != null) AddView(currMeas, typeof(MonitorSpectrumViewContainer), null);

            // The active view is set only after all views exist, and only if the base class has
            // chosen a current view.
            if(_currentMeasView != null)
                this.ActiveMeasurementView = (IMeasurementViewContainer)_currentMeasView;

        }

        #endregion
    }
}
