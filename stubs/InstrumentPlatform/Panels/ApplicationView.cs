// Stand-in for the host framework's mode view (Agilent.SA.Application): a WinForms UserControl
// holding one view container per measurement, showing the current measurement's, swapping on a
// measurement switch, and opening Mode Setup, Save and Recall as the front-panel keys ask.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public enum InstrumentStyle { Default }

    public interface IMeasurementViewContainer
    {
        IMeasurement Measurement { get; }
    }

    public class ApplicationView : UserControl
    {
        private readonly Dictionary<IMeasurement, Control> _views = new Dictionary<IMeasurement, Control>();
        protected IApplication _application;
        protected object _currentMeasView;

        public ApplicationView(InstrumentStyle style, IApplication app)
        {
            _application = app;
            Size = new Size(800, 480);
            if (app != null) app.MeasurementSwappedEvent += (s, e) => SwapMeasurementDisplays();
        }

        public IApplication Application { get { return _application; } }
        public IDataDictionary DataDictionary { get { return _application.DataDictionary; } }
        public IMeasurementViewContainer ActiveMeasurementView { get; set; }
        public Control CurrentView { get { return _currentMeasView as Control; } }

        public virtual int SingleHelpContext { get { return 1001; } }
        public virtual int ContinuousHelpContext { get { return 1002; } }
        public virtual int RestartHelpContext { get { return 1003; } }

        /// <summary>Makes the view container of the given type for the measurement; the current
        /// measurement's becomes the one shown, as on a swap.</summary>
        protected void AddView(IMeasurement measurement, Type viewType, object unused)
        {
            var view = (Control)Activator.CreateInstance(viewType, measurement);
            view.Dock = DockStyle.Fill;
            view.Visible = false;
            Controls.Add(view);
            _views[measurement] = view;
            if (measurement == _application.CurrentMeasurement) SwapMeasurementDisplays();
        }

        private void Show(Control view)
        {
            foreach (Control c in _views.Values) c.Visible = c == view;
            _currentMeasView = view;
        }

        protected virtual void SwapMeasurementDisplays()
        {
            if (_views.TryGetValue(_application.CurrentMeasurement, out Control view))
            {
                Show(view);
                ActiveMeasurementView = (IMeasurementViewContainer)view;
            }
        }

        protected virtual void ProcessModeSetup() { }
        public virtual void ShowSave() { }
        public virtual void ShowRecall() { }

        /// <summary>The Mode Setup front-panel key.</summary>
        public void PressModeSetup() { ProcessModeSetup(); }
    }

    /// <summary>A measurement's display: its name and its trace, drawn plainly.</summary>
    public class MeasurementViewContainer : UserControl, IMeasurementViewContainer
    {
        public MeasurementViewContainer(IMeasurement measurement)
        {
            Measurement = measurement;
            BackColor = Color.Black;
            DoubleBuffered = true;
        }

        public IMeasurement Measurement { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.DrawString(Measurement.Name, new Font(FontFamily.GenericSansSerif, 14), Brushes.White, 8, 8);
            double[] trace = (Measurement as MeasurementBase)?.DisplayTrace ?? new double[0];
            if (trace.Length < 2) return;
            double min = trace.Min(), max = trace.Max();
            if (max - min < 1) max = min + 1;
            var r = new Rectangle(10, 40, Math.Max(10, Width - 20), Math.Max(10, Height - 50));
            g.DrawRectangle(Pens.Gray, r);
            var points = trace.Select((v, i) => new PointF(r.Left + i * (float)r.Width / (trace.Length - 1),
                r.Bottom - (float)((v - min) / (max - min)) * r.Height)).ToArray();
            g.DrawLines(Pens.Yellow, points);
        }
    }
}
