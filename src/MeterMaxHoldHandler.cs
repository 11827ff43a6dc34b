/*
 * Resets meter max-hold readings on a repeating timer. Each tick overwrites every bargraph's max
 * detector power with its current power, and its max-power frequency with the UI center frequency.
 * In the MONitor measurement the bar-power max values are reset as well. The hold time parameter
 * sets the timer period in seconds, and the hold type parameter runs the timer for any type except
 * Infinite. Both parameters are wired through the event manager at construction, so the timer
 * follows later changes without further calls.
 */
using System;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;

namespace Agilent.SA.EMIReceiver
{
    /// <summary>
    /// Periodically resets the meter max-hold readings to the current detector levels unless the
    /// hold type is Infinite.
    /// </summary>
    public class MeterMaxHoldHandler
    {
        private EMIReceiverApp m_app;
        private IDataDictionary m_data;
        private IAmplitudeParameterArray m_maxPower;
        private IAmplitudeParameterArray m_currPower;
        private IFrequencyParameterArray m_maxPowerFreq;
        private IFrequencyParameter m_centerFreq;
        private ITimeParameter m_maxHoldTime;
        private IEnumParameter m_maxHoldType;
        private System.Timers.Timer m_timer;

        public MeterMaxHoldHandler(IDataDictionary data, EMIReceiverApp app, EventConnectionManager eventManager)
        {
            m_data = data;
            m_app = app;
            m_maxPower = m_data.SafeGet<IAmplitudeParameterArray>(Names.MaxDetectorPower);
            m_currPower = m_data.SafeGet<IAmplitudeParameterArray>(Names.CurrDetectorPower);
            m_maxPowerFreq = m_data.SafeGet<IFrequencyParameterArray>(Names.MaxDetectorPowerFreq);
            m_centerFreq = m_data.SafeGet<IFrequencyParameter>("Center Frequency UI");
            m_maxHoldTime = m_data.SafeGet<ITimeParameter>(Names.MaxHoldTime);
            m_maxHoldType = m_data.SafeGet<IEnumParameter>(Names.MaxHoldTimeType);

            m_timer = new System.Timers.Timer();
            // Hold time is in seconds while the timer interval is in milliseconds, so a hold time
            // of 2 gives 2000 ms.
            m_timer.Interval = m_maxHoldTime.Value * 1000;
            // The timer starts stopped; it only runs after the hold type changes to a value other
            // than Infinite.
            m_timer.Enabled = false;

            m_timer.Elapsed += OnTimerElapsed;
            eventManager.Add(m_maxHoldTime, OnMaxHoldTime_ValueChanged);
            eventManager.Add(m_maxHoldType, OnMaxHoldType_ValueChanged);
        }

        /// <summary>
        /// Only the period changes here; whether the timer runs is left to the hold-type handler.
        /// </summary>
        private void OnMaxHoldTime_ValueChanged(object sender, EventArgs e)
        {
            m_timer.Interval = m_maxHoldTime.Value * 1000;
        }

        private void OnMaxHoldType_ValueChanged(object sender, EventArgs e)
        {
            // With Infinite the timer stops, so these max readings are no longer reset by this
            // class.
            if ((MaxHoldTimeType)m_maxHoldType.Value == MaxHoldTimeType.Infinite)
            {
                m_timer.Enabled = false;
            }
            else
            {
                m_timer.Enabled = true;
            }
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The power and frequency arrays are indexed per bargraph, so BARGRAPH_NUM bounds the
            // loop.
            for (int i = 0; i < BargraphStateFactory.BARGRAPH_NUM; i++)
            {
                m_maxPower[i].Value = m_currPower[i].Value;
                m_maxPowerFreq[i].Value = m_centerFreq.Value;
            }

            // The bar-power arrays are looked up on each tick, not at construction, and only while
            // the current measurement is named MONitor.
            if (m_app.CurrentMeasurement.Name == "MONitor")
            {
                IAmplitudeParameterArray maxbp = m_data.SafeGet<IAmplitudeParameterArray>(Names.MaxDetectorBarPower);
                IAmplitudeParameterArray currbp = m_data.SafeGet<IAmplitudeParameterArray>(Names.CurrDetectorBarPower);

                for (int i = 0; i < BargraphStateFactory.BARGRAPH_NUM; i++)
                {
                    maxbp[i].Value = currbp[i].Value;
                }
            }
        }
    }
}
