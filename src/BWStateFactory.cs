/*
 * Builds the two enum parameters that hold the bandwidth filter choice. They are keyed "Resolution
 * Bandwidth Filter Bandwidth" and "BW Type Bwcc", the same keys ModeESUBwccStateFactory.SetBWType
 * looks up, so that method keeps these two values in step. Both start at the 3 dB setting.
 */
namespace Agilent.SA.EMIReceiver
{
	using System;

	using Agilent.SA.Utils;

	using Agilent.SA.GPSA;
	using Agilent.SA.Types;

	using Agilent.SA.Measurements;
	using Agilent.SA.Measurements.FrequencyScan;

	#region StateFactory

	using Keysight.Ccl.Api;
	using Keysight.Ccl.Api.UI;
	using Agilent.SA.Application;
	using Agilent.SA.Kernel;
	using Agilent.SA.UIUtils;

	using Keysight.SA.Data;

	using Agilent.SA.InstInterfaces;

    public class BWStateFactory : StateFactoryBase
    {
        private IEnumParameter m_filterBWType;
        private IEnumParameter m_bwType;

        public BWStateFactory(IDataDictionary data) : base("BWStateFactory")
        {
            // Each filter member carries its display text and its SCPI mnemonic. The four members
            // take the numbers 0, 1, 0, 1, which repeat.
            m_filterBWType = new EnumParameter<RbwFilterBw>(false);
            m_filterBWType.Members.Add(new EnumMemberInfo(RbwFilterBw.Num3dB, "-3dB", "DB3", 0, true, true));
            m_filterBWType.Members.Add(new EnumMemberInfo(RbwFilterBw.Num6dB, "-6dB", "DB6", 1, true, true));
            m_filterBWType.Members.Add(new EnumMemberInfo(RbwFilterBw.Impulse, "Impulse", "IMPulse", 0, true, true));
            m_filterBWType.Members.Add(new EnumMemberInfo(RbwFilterBw.Noise, "Noise", "NOISe", 1, true, true));
            m_filterBWType.Key = "Resolution Bandwidth Filter Bandwidth";
            m_filterBWType.DefaultValue = m_filterBWType.Value = RbwFilterBw.Num3dB;

            // No members are added here, unlike the filter parameter above. Only the key and the
            // Type3dB start value are set.
            m_bwType = new EnumParameter<BWTypeBwcc>(true);
            m_bwType.Key = "BW Type Bwcc";
            m_bwType.DefaultValue = m_bwType.Value = Agilent.SA.Types.BWTypeBwcc.Type3dB;
        }
    }

	#endregion StateFactory
}
