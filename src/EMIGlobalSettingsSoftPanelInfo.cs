/*
 * Sets help context numbers on a global settings panel and on three keys inherited from its base
 * class, _useGlobalCF, _useGlobalEMCStandard and _restoreDefaults. Both constructors assign the
 * same values; they differ only in whether args is forwarded to the base.
 */
using System.Windows.Forms;

using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
	/// <summary>
	/// Summary description for GlobalSettingsSoftPanelInfo.
	/// </summary>
	public class EMIGlobalSettingsSoftPanelInfo : GlobalSettingsSoftPanelInfo
	{
		public EMIGlobalSettingsSoftPanelInfo(IDataDictionary data, object[] args) : base(data, args)
		{
			HelpContext=32041;
   			_useGlobalCF.HelpContext=32042;
			_useGlobalEMCStandard.HelpContext=32043;
			_restoreDefaults.HelpContext=32044;
		}

		/// <summary>
		/// Keep these numbers in step with the args overload above.
		/// </summary>
		public EMIGlobalSettingsSoftPanelInfo(IDataDictionary data) : base(data)
		{
			HelpContext=32041;
   			_useGlobalCF.HelpContext=32042;
			_useGlobalEMCStandard.HelpContext=32043;
			_restoreDefaults.HelpContext=32044;
		}
	}
}
