/*
 * Runs the inherited LISN adjustment only after remeasurement has stopped, reading that flag from
 * the frequency-scan entry of the data dictionary; the remeasure-stopped dependency type is handed
 * to the base constructor.
 */
using System;
using Agilent.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.FrequencyScan;
using Agilent.SA.Utility;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements.EMIReceiver
{
	public class LISNTypeDepInfo : Agilent.SA.Measurements.LISNTypeDepInfo
	{
		private IBooleanParameter m_isRemeasStopped;

		public LISNTypeDepInfo( IDataDictionary data ) : base( data, m_sups )
		{
			m_isRemeasStopped = ( (DataDictionary)_data[FrequencyScanMeasurement.NameStrings.FSCan] )[
				NameStrings.IsRemeasStopped] as IBooleanParameter;
		}

		public override void Adjust()
		{
			if ( !m_isRemeasStopped.Value ) return;

			base.Adjust();
		}

		/// <summary>
		/// Static, so it already exists when the constructor passes it to the base.
		/// </summary>
		static Type[] m_sups = { typeof(RemeasStoppedDepInfo) };
	}

	public class RemeasStoppedDepInfo : DataObjDepInfo
	{
		public RemeasStoppedDepInfo( IDataDictionary m_data )
			: base( m_data.SafeGet<IBooleanParameter>( Agilent.SA.Measurements.FrequencyScan.NameStrings.IsRemeasStopped ) )
		{
		}
	}
}
