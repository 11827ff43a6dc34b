namespace Agilent.SA.EMIReceiver
{
	using Keysight.Ccl.Api.UI;

	using Agilent.SA.Utils;

	/// <summary>Meter RPG Step Provider</summary>
	/// <description>
	/// 
	/// This calculates the next meter value based on the number of ticks from a reported tick. 
	/// 
	/// </description>
	public class MeterRpgProvider : INumericStepProvider, INumericStepProvider<double>
	{
		/// <summary>
		/// MeterRpgProvider
		/// </summary>
		public MeterRpgProvider() : base()
		{
		}

		/// <summary>
		/// GetNextValue provides the next value, offset from the current value by the number of ticks:
		/// steps of 0.01 below 1.0, steps of 1 otherwise.
		/// </summary>
		/// <param name="curVal">Last reported value from the RPG.</param>
		/// <param name="numTicks">The number of ticks requested to increment or decrement.</param>
		/// <returns>Returns the next value to provide to the caller.</returns>
		public double GetNextValue(double curVal, int numTicks)
		{
			if (curVal < 1.0)
			{
				return curVal + (numTicks * 0.01);
			}
			else
			{
				// From 1.0 upward, each tick moves the value by 1, so 1.5 minus 2 ticks gives
				// -0.5, with no lower limit.
				return curVal + numTicks;
			}
	  }
	}
}
