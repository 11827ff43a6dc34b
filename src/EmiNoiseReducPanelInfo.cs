/*
 * Builds the noise reduction soft-key panel, with rotary keys for noise floor extension and phase
 * noise compensation. Initialize creates both keys first. Then the license handler is fetched and
 * AddOnOffToButtons checks each feature's license. A licensed feature has its key bound to an
 * on/off parameter from the data dictionary; an unlicensed feature's key is hidden. Turning noise
 * floor extension off posts an advisory message, and turning it on clears that message. The phase
 * noise key's enabled state mirrors its parameter's enabled state, both when the panel is built
 * and on every later change.
 */
namespace Agilent.SA.EMIReceiver
{
	using System;
	using System.Windows.Forms;
	using Agilent.SA.AppCommon;
	using Agilent.SA.Application;
	using Agilent.SA.InstInterfaces;
	using Agilent.SA.LogicalLicenseInterfaces;
	using Agilent.SA.LicenseHandlerInterfaces;
	using Keysight.SA.Data;

	/// <summary>
	/// Noise reduction panel.  Has items for the Noise Floor Extension and Phase Noise Compensation.
	/// </summary>
	public class EmiNoiseReducPanelInfo : SoftPanelInfo
	{
		private IRotarySoftKeyInfo _noiseFloorExtensionInfo;
		private IRotarySoftKeyInfo _pnCompensationInfo;

		IOnOffParameter _noiseFloorExtension;
		IOnOffParameter _pnCompensation;
		/// <summary>
		/// This is used only by the two Create methods, to read each feature's license state.
		/// </summary>
		ILogicalLicenseHandler _licenseHandler;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="data"></param>
		public EmiNoiseReducPanelInfo(IDataDictionary data)
			: base(data)
		{
			// The keys must exist before AddOnOffToButtons binds parameters to them, and
			// _licenseHandler must be assigned before that call reads licenses.
			Initialize();

			_licenseHandler = LicenseHandlerHelper.GetLicenseHandler();
			AddOnOffToButtons();
            HelpContext = 4032;
		}

		private void Initialize()
		{
			this.Title = Agilent.SA.Application.ResourceCatalog.SoftpanelResources.NoiseReducTitle;
			this.Name = typeof(EmiNoiseReducPanelInfo).Name;

			// the noise floor extension key
			_noiseFloorExtensionInfo = AddRotaryKey(RotaryStyle.ElementList, 
				Agilent.SA.Application.ResourceCatalog.SoftpanelResources.NoiseFloorExtension);
			_noiseFloorExtensionInfo.Enabled = true; 
            _noiseFloorExtensionInfo.HelpContext = 4033;
			_noiseFloorExtensionInfo.KeyState = SoftKeyStates.Normal;
			_noiseFloorExtensionInfo.SelectedKeyState = false;
			_noiseFloorExtensionInfo.SupplementalText = "(Supplemental)";
			_noiseFloorExtensionInfo.UserEnabled = false;

			// the phase noise compensation key
			_pnCompensationInfo = this.AddRotaryKey( RotaryStyle.ElementList, 
				Agilent.SA.Application.ResourceCatalog.SoftpanelResources.PhaseNoiseCompensation);
            _pnCompensationInfo.HelpContext = -1;
			_pnCompensationInfo.KeyState = SoftKeyStates.Normal;
			_pnCompensationInfo.SelectedKeyState = false;
			_pnCompensationInfo.SupplementalText = "(Supplemental)";
			_pnCompensationInfo.UserEnabled = false;
		}

		private void AddOnOffToButtons()
		{
			CreateNoiseFloorExtension();
			CreatePhaseNoiseCompensation();
		}

		private void CreateNoiseFloorExtension()
		{
			ILogicalLicenseInfo noiseFloorExstLicense = _licenseHandler.GetLicenseInfo("NoiseFloorExtension");
			// Without the license the key is hidden and no parameter is bound or subscribed, so
			// _noiseFloorExtension stays unset.
			if (noiseFloorExstLicense.State)
			{
                _noiseFloorExtension = _dataDictionary["NoiseCorrections"] as IOnOffParameter;
				_noiseFloorExtensionInfo.AddElement(_noiseFloorExtension);
				_noiseFloorExtensionInfo.SelectedEnumParameter = _noiseFloorExtension;
				// The soft key is created on demand; the value subscription is made only if a soft
				// key exists afterwards.
				if(_noiseFloorExtensionInfo.SoftKey == null)
				{
					_noiseFloorExtensionInfo.CreateSoftKey();
				}
				if(_noiseFloorExtensionInfo.SoftKey != null)
				{
					// This subscribes directly to ValueChanged rather than through AddEventInfo,
					// so the handler runs on every value change of NoiseCorrections.
					_noiseFloorExtension.ValueChanged += new EventHandler(OnNoiseFloorOnOffChanged);
				}
			}
			else
			{
				this._noiseFloorExtensionInfo.Visible = false;
			}
		}

		private void CreatePhaseNoiseCompensation()
		{
			ILogicalLicenseInfo phaseNoiseLicense = _licenseHandler.GetLicenseInfo("PhaseNoiseCompensation");
			if (phaseNoiseLicense.State)
			{
                // The key binds to the PhaseNoiseCompensation parameter as both its element and
                // its selected enum parameter.
                _pnCompensation = _dataDictionary["PhaseNoiseCompensation"] as IOnOffParameter;
				_pnCompensationInfo.AddElement(_pnCompensation);
				_pnCompensationInfo.SelectedEnumParameter = _pnCompensation;
				if(_pnCompensationInfo.SoftKey == null)
				{
					_pnCompensationInfo.CreateSoftKey();
				}
				if(_pnCompensationInfo.SoftKey != null)
				{
					// The key follows the parameter's enabled state through the parameter's
					// EnabledChanged event.
					_pnCompensation.EnabledChanged += new EventHandler(OnPhaseNoiseOnOffChanged);

					// update enabled status:
					OnPhaseNoiseOnOffChanged(this, EventArgs.Empty);
					return;
				}
			}
			else
			{
				this._pnCompensationInfo.Visible = false;
			}
		}

		/// <summary>
		/// Displays advisory message when noise floor extension is turned off.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNoiseFloorOnOffChanged(object sender, EventArgs e)
		{
			IMessageService service = InstrumentServiceProvider.GetService<IMessageService>();

			if (service != null)
			{
				// Off posts the message, and any other value clears it, so the post and the clear
				// must use the same text.
				if(this._noiseFloorExtension.Value == OnOffValue.Off)
				{
					service.PostAdvisoryMsg("Noise Floor Extension OFF");
				}
				else
				{
					service.ClearAdvisoryMsg("Noise Floor Extension OFF");			
				}
			}
		}

		/// <summary>
		/// Updates the Phase noise compensation key when the phase noise compensation parameter
		/// enabled state is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPhaseNoiseOnOffChanged(object sender, EventArgs e)
		{
			// The key's Enabled is copied from the parameter, so the key greys out whenever the
			// parameter is disabled.
			_pnCompensationInfo.Enabled = _pnCompensation.Enabled;
		}
	}
}
