/*
 * Builds a two-key one-of-N panel that chooses between an adjustable and an infinite peak hold
 * mode. Both keys are grouped and bound to the MaxHoldTimeType enum parameter. The adjustable key
 * is an active-function key that also carries the MaxHoldTime time parameter. If the enum already
 * reads Adjustable at construction, that key is made the active function.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Adds Softpanel info for peak hold time.
    /// </summary>
	public class MaxHoldPanelInfo : SoftPanelInfo
	{
        //Declaration of variables
		protected IActiveOneOfNSelectionSoftKeyInfo m_adjustbleMaxHoldMode;
		protected IOneOfNSelectionSoftKeyInfo m_infiniteMaxHoldMode;

        /// <summary>
        /// Contructor of the MaxHoldPanelInfo.
        /// The parameters are defined with their default values and 
        /// the COMMANDs are initialised.
        /// </summary>
        /// <param name="data"><see cref= "IDataDictionary">data</see></param>
		public MaxHoldPanelInfo(IDataDictionary data) : base(data)
		{                        
            Name = "MaxHoldPanelInfo";
            Title = SoftpanelResources.PeakHoldTimeTitle;
            HelpContext = 32035;

            // Both fields are still null here, so each argument carries only its declared type
            // into the factory; the returned keys replace them.
            m_adjustbleMaxHoldMode = SoftKeyInfoFactory.CreateInstance(m_adjustbleMaxHoldMode);
            m_infiniteMaxHoldMode = SoftKeyInfoFactory.CreateInstance(m_infiniteMaxHoldMode);

			m_adjustbleMaxHoldMode.SetMultilineLabels(SoftpanelResources.Adjustable);
			// Only the adjustable key gets a data parameter, so only it has a hold time value to
			// edit.
			m_adjustbleMaxHoldMode.SelectedDataParameter = _dataDictionary[Names.MaxHoldTime] as ITimeParameter;
			m_adjustbleMaxHoldMode.KeyState = SoftKeyStates.Normal;
			// ButtonData is the MaxHoldTimeType value this key stands for within the bound group.
			m_adjustbleMaxHoldMode.ButtonData = MaxHoldTimeType.Adjustable;
			m_adjustbleMaxHoldMode.HelpContext = 32036;
			m_adjustbleMaxHoldMode.Position = 0;
			Add(m_adjustbleMaxHoldMode);

			m_infiniteMaxHoldMode.SetMultilineLabels(SoftpanelResources.Infinite);
			m_infiniteMaxHoldMode.ButtonData = MaxHoldTimeType.Infinite;
			m_infiniteMaxHoldMode.KeyState = SoftKeyStates.Normal;
			m_infiniteMaxHoldMode.HelpContext = 32038;
			m_infiniteMaxHoldMode.Position = 1;
			Add(m_infiniteMaxHoldMode);
            
			// Grouping the two keys under one list makes them exclusive choices of the bound enum,
			// matched through each key's ButtonData.
			OneOfNInfoList m_oneOfNMaxHoldMode = new OneOfNInfoList(new IOneOfNSelectionInfo[]{m_adjustbleMaxHoldMode, m_infiniteMaxHoldMode});
            m_oneOfNMaxHoldMode.BindParameter = _dataDictionary.SafeGet<IEnumParameter>(Names.MaxHoldTimeType);
			OneOfNInfoListCollection.Add(m_oneOfNMaxHoldMode);

            // Reads the same dictionary entry as the group binding. The value is checked once,
            // here, so this class does not set the active function on a later switch to
            // Adjustable.
            IEnumParameter m_enumMaxHoldTimeType = _dataDictionary.SafeGet<IEnumParameter>(Names.MaxHoldTimeType);
			if((MaxHoldTimeType)m_enumMaxHoldTimeType.Value == MaxHoldTimeType.Adjustable)
			{
				ActiveFunction = m_adjustbleMaxHoldMode;
			}
		}//End of Constructor

	}//End of Class MaxHoldPanelInfo

}//End of namespace Agilent.SA.EMIReceiver
