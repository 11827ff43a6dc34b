// Stand-in for the host framework's measurement base class (Agilent.SA.Application): a
// measurement's own dictionary (falling back to its application's), its continuous-mode setting
// and its run state (running, stopped, paused). A measurement is taken at once when it runs.
using System;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public enum RunState { Stopped, Running, Paused }

    public interface IMeasurement
    {
        string Name { get; }
        string ScpiName { get; }
        IDataDictionary DataDictionary { get; }
        RunState State { get; }
        void Restart();
        void Abort();
        void Pause();
        void Resume();
        void AbortAndRestart(bool restart);
        void WaitMeasureDone();
    }

    public abstract class MeasurementBase : IMeasurement
    {
        private readonly DataDictionary _dictionary;
        private RunState _state;

        protected MeasurementBase(string name, IApplication app, MeasConfig config)
        {
            Name = ScpiName = name;
            ParentApplication = app;
            Config = config;
            _dictionary = new DataDictionary(app.DataDictionary);
            app.DataDictionary.Add(name, _dictionary);
            Continuous = Add(new BooleanParameter { Key = "Continuous", DefaultValue = true, Value = true });
            Continuous.ValueChanged += (s, e) => OnContinuousChanged();
        }

        public string Name { get; }
        public string ScpiName { get; }
        public IApplication ParentApplication { get; }
        public MeasConfig Config { get; }
        public IDataDictionary DataDictionary { get { return _dictionary; } }
        public IBooleanParameter Continuous { get; }
        public string RelationKey { get; private set; }
        public int MeasurementCount { get; private set; }
        /// <summary>What the measurement's display draws.</summary>
        public virtual double[] DisplayTrace { get { return null; } }

        public RunState State
        {
            get { return _state; }
            protected set { if (_state != value) { _state = value; OnStateChanged(); } }
        }

        protected T Add<T>(T setting) where T : class
        {
            _dictionary.Add((setting as IDataObject)?.Key ?? ((IParameterArray)setting).Key, setting);
            return setting;
        }

        public void ConstructRelationWithMac(string relativeKeyPath) { RelationKey = relativeKeyPath + "." + Name; }

        /// <summary>Takes one measurement from the receiver.</summary>
        protected abstract void Measure();
        protected virtual void OnStateChanged() { }

        /// <summary>Hands the measurement's results to its application before a state is saved.</summary>
        public virtual void PrepareSave() { }

        /// <summary>Starts over: one measurement now; it keeps running in continuous mode.</summary>
        public virtual void Restart()
        {
            State = RunState.Running;
            Measure();
            MeasurementCount++;
            if (!Continuous.Value) State = RunState.Stopped;
        }

        public virtual void Abort() { State = RunState.Stopped; }
        public virtual void Pause() { if (State == RunState.Running) State = RunState.Paused; }

        /// <summary>A paused measurement carries on: running in continuous mode, else it finishes.</summary>
        public virtual void Resume()
        {
            if (State != RunState.Paused) return;
            State = RunState.Running;
            if (!Continuous.Value)
            {
                Measure();
                MeasurementCount++;
                State = RunState.Stopped;
            }
        }

        public void AbortAndRestart(bool restart)
        {
            Abort();
            if (restart) Restart();
        }

        public void WaitMeasureDone() { }

        /// <summary>The Single and Cont keys: the other mode is taken, the same mode measures anew.</summary>
        public void SingleOrCont(bool continuous)
        {
            if (Continuous.Value == continuous) AbortAndRestart(true);
            else Continuous.Value = continuous;
        }

        private void OnContinuousChanged()
        {
            if (Continuous.Value && State == RunState.Stopped && ParentApplication.CurrentMeasurement == this) Restart();
            else if (!Continuous.Value && State == RunState.Running) State = RunState.Stopped;
        }

        protected void Post(string message)
        {
            InstrumentServiceProvider.GetService<IMessageService>()?.PostAdvisoryMsg(message);
        }

        public override string ToString() { return Name; }
    }
}
