/*
 * Builds a one-of-N panel of seven keys, Off and Limit1 through Limit6, that chooses which limit
 * line one meter uses. The keys are grouped and bound to the element of the UseLimitLine enum
 * array that belongs to the meter selected when the panel is constructed. Each key returns to the
 * previous panel after it is pressed. The binding is made only in the constructor, so this class
 * does not rebind the keys if the selected meter changes later.
 */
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
	/// Adds Softpanel info for UseLimitLine.
	/// </summary>
	public class UseLimitLinePanelInfo : SoftPanelInfo
	{
		//Declaration of variables		
		IOneOfNSelectionSoftKeyInfo m_off;
		IOneOfNSelectionSoftKeyInfo m_Limit1;
		IOneOfNSelectionSoftKeyInfo m_Limit2;
		IOneOfNSelectionSoftKeyInfo m_Limit3;
		IOneOfNSelectionSoftKeyInfo m_Limit4;
		IOneOfNSelectionSoftKeyInfo m_Limit5;
		IOneOfNSelectionSoftKeyInfo m_Limit6;
		/// <summary>
		/// One-based meter number from SelectedBargraph, used to index the per-meter UseLimitLine
		/// array.
		/// </summary>
		IIntParameter m_selectedMeter;

        /// <summary>
        /// Constructor of the UseLimitLinePanelInfo.
        /// The parameters are defined with their default values and 
        /// the COMMANDs are initialised.
        /// </summary>
        /// <param name="data"><see cref= "IDataDictionary">data</see></param>
        public UseLimitLinePanelInfo(IDataDictionary data)
            : base(data)
        {
            m_selectedMeter = _dataDictionary.SafeGet<IIntParameter>(Names.SelectedBargraph);
            Name = "UseLimitLinePanelInfo";
            Title = SoftpanelResources.UseLimitLine;
            // Help context -1, where the other panels set positive help numbers.
            HelpContext = -1;

            m_off = AddOneOfnSelectionKey(ImmediateActionStyle.Off, SoftpanelResources.Off);
            m_off.ButtonData = UseLimitLine.Off;
            m_off.Position = 0;
            // ReturnToPrevious is set on every key, so any selection branches back to the previous
            // panel.
            m_off.BranchContext = SoftPanelInfo.ReturnToPrevious;

            // The label comes from the GUI name of the same UseLimitLine member that is set as
            // ButtonData, which keeps the label and the stored value paired.
            m_Limit1 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit1, null));
            m_Limit1.ButtonData = UseLimitLine.Limit1;
            m_Limit1.Position = 1;
            m_Limit1.BranchContext = SoftPanelInfo.ReturnToPrevious;

            m_Limit2 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit2, null));
            m_Limit2.ButtonData = UseLimitLine.Limit2;
            m_Limit2.Position = 2;
            m_Limit2.BranchContext = SoftPanelInfo.ReturnToPrevious;

            m_Limit3 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit3, null));
            m_Limit3.ButtonData = UseLimitLine.Limit3;
            m_Limit3.Position = 3;
            m_Limit3.BranchContext = SoftPanelInfo.ReturnToPrevious;

            m_Limit4 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit4, null));
            m_Limit4.ButtonData = UseLimitLine.Limit4;
            m_Limit4.Position = 4;
            m_Limit4.BranchContext = SoftPanelInfo.ReturnToPrevious;

            m_Limit5 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit5, null));
            m_Limit5.ButtonData = UseLimitLine.Limit5;
            m_Limit5.Position = 5;
            m_Limit5.BranchContext = SoftPanelInfo.ReturnToPrevious;

            m_Limit6 = AddOneOfnSelectionKey(ImmediateActionStyle.Off, EnumUtils.GetGuiName(UseLimitLine.Limit6, null));
            m_Limit6.ButtonData = UseLimitLine.Limit6;
            m_Limit6.Position = 6;
            m_Limit6.BranchContext = SoftPanelInfo.ReturnToPrevious;

            // Array order matches Position 0 through 6.
            OneOfNInfoList m_oneOfNUseLimitLine = new OneOfNInfoList(new IOneOfNSelectionInfo[] { m_off, m_Limit1, m_Limit2, m_Limit3, m_Limit4, m_Limit5, m_Limit6 });
            IEnumParameterArray m_enumUseLimitLineArray = _dataDictionary.SafeGet<IEnumParameterArray>(Names.UseLimitLine);
            // SelectedBargraph is one-based, so meter 1 binds element 0 and meter 3 binds element
            // 2; a value of 0 would give index -1.
            m_oneOfNUseLimitLine.BindParameter = m_enumUseLimitLineArray[m_selectedMeter.Value - 1];
            OneOfNInfoListCollection.Add(m_oneOfNUseLimitLine);
        }//End of constructor

	}//End of Class UseLimitLinePanelInfo

}//End of namespace Agilent.SA.EMIReceiver
