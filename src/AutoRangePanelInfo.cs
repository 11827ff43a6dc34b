/*
 * Builds a soft panel with two momentary rotary keys, auto range and auto preamp. Each key toggles
 * between On and Off and is bound to a boolean parameter taken from the shared data dictionary by
 * name. The constructor passes the dictionary to the base class, and Initialize then adds and
 * configures both keys before the panel's help context is set.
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
	/// Adds Softpanel info for autorange and autopreamp.
	/// </summary>
    public class AutoRangePanelInfo : SoftPanelInfo
    {
        IRotarySoftKeyInfo m_autoRangeState;
        IRotarySoftKeyInfo m_autoPreamp;

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="data"> <see cref="IDataDictionary">IDataDictionary</see> - object containing all data </param>
        public AutoRangePanelInfo(IDataDictionary data)
            : base(data)
        {
            Initialize();
            HelpContext = 32058;
        }

        /// <summary>
        /// Initializes all the parameters and their associated info.
        /// </summary>
        private void Initialize()
        {
            Name = "AutoRangePanelInfo";
            Title = SoftpanelResources.AutorangeTitle;

            // Momentary rotary style; the element order below makes the On label carry true and
            // the Off label carry false.
            m_autoRangeState = AddRotaryKey(RotaryStyle.Momentary, SoftpanelResources.Autorange);
            m_autoRangeState.AddElement(SoftpanelResources.On, true);
            m_autoRangeState.AddElement(SoftpanelResources.Off, false);
            m_autoRangeState.Enabled = true;
            m_autoRangeState.HelpContext = 32059;
            m_autoRangeState.KeyState = SoftKeyStates.Normal;
            // Position 0 puts auto range first; the preamp key takes slot 1.
            m_autoRangeState.Position = 0;
            // If the entry is not an IBooleanParameter, the as cast yields null instead of
            // throwing.
            m_autoRangeState.SelectedBooleanParameter = _dataDictionary[Names.AutoRange] as IBooleanParameter;

            m_autoPreamp = AddRotaryKey(RotaryStyle.Momentary, SoftpanelResources.AutoPreamp);
            m_autoPreamp.AddElement(SoftpanelResources.On, true);
            m_autoPreamp.AddElement(SoftpanelResources.Off, false);
            m_autoPreamp.Enabled = true;
            m_autoPreamp.HelpContext = 32061;
            m_autoPreamp.KeyState = SoftKeyStates.Normal;
            m_autoPreamp.Position = 1;
            // Same setup as the auto range key, bound to the AutoPreamp entry instead.
            m_autoPreamp.SelectedBooleanParameter = _dataDictionary[Names.AutoPreamp] as IBooleanParameter;
        }
    }
}
