/*
 * Creates immediate actions for deleting all limit lines, updating the LISN limit offset and
 * centering the preselector, binding each to a callback on the EMI receiver app and to SCPI
 * commands. The app and dictionary given to the constructor are used only when InitializeFactory
 * runs.
 */
using System;
using Agilent.SA.Application;
using Agilent.SA.Data;
using Agilent.SA.EMIReceiver;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared.Utils;
using Agilent.SA.Measurements.EMIReceiver;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
	public class EmiActionStateFactory : StateFactoryBase
	{
		private IDataDictionary _data;
		private EMIReceiverApp _app;
		private ImmediateAction _deleteAllLimits;
		private ImmediateAction _offsetUpdate;
		private ImmediateAction _preselectorCenter;

		public EmiActionStateFactory( IDataDictionary data, EMIReceiverApp app )
		{
			_data = data;
			_app = app;
		}

		protected override void InitializeFactory()
		{
			_deleteAllLimits = new ImmediateAction();
			_deleteAllLimits.CallbackDelegate =
				new Action( _app.DeleteAllLimitCommand );

			// The action is reachable both by the plain limit-line path and by the FSCan-prefixed
			// path.
			SetScpiCommand( _deleteAllLimits, ":CALCulate:LLINe<>:ALL:DELete" );
			_scpiExtender.SetImmediateActionCommand( _deleteAllLimits,
				  ":CALCulate:FSCan:LLINe<>:ALL:DELete" );

			_offsetUpdate = new ImmediateAction();
			_offsetUpdate = HppCclUtil.ImmediateActionArray(
				new HppCclUtil.Delegate_int( _app.UpdateOffsetCommand ) );

			// The limit-line index is fixed to the integer value of E9320Limit.LISN, so these
			// commands address only that one line.
			SetScpiCommand( _offsetUpdate,
				":CALCulate:LLINe<" + ( int )E9320Limit.LISN + ">:OFFSet:UPDate" );
			SetScpiCommand( _offsetUpdate, 
				":CALCulate:FSCan:LLINe<" + (int)E9320Limit.LISN + ">:OFFSet:UPDate" );

			_preselectorCenter = new ImmediateAction();
			_preselectorCenter.CallbackDelegate = new Action( _app.PreselectorCenterCommand );
			_data.Add( "Preselector Center", _preselectorCenter );
			SetScpiCommand( _preselectorCenter, "[:SENSe]:POWer[:RF]:PCENter" );
		}
	}
}
