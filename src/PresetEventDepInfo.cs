/*
 * Turns the application's Presetted event into a dependency change by calling OnChanged, so
 * dependents can react to a preset.
 */
using Agilent.SA.Application;
using Common.DR;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Wrapper class for the Framework preset event.
    /// </summary>
    public class PresetEventDepInfo : DependencyInfo
    {
        /// <summary>
        /// Reaches the same event through the measurement's parent application.
        /// </summary>
        public PresetEventDepInfo(MeasurementBase meas) 
            : base()
        {
            meas.ParentApplication.Presetted += OnChanged;
        }

        public PresetEventDepInfo(IApplication app) 
            : base()
        {
            app.Presetted += OnChanged;
        }
    }
}
