// The host's part: sets up the platform, loads the mode (construct, Initialize, SCPI tree, start),
// shows its view, and takes the lines a user types: SCPI, !key presses, =value entries and ~knob
// turns. Every error or advisory posted is printed as it comes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.EMIReceiver;
using Agilent.SA.InstInterfaces;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI.Scpi;

namespace ModeHost
{
    /// <summary>
    /// Builds the whole instrument stack in the constructor, then turns each typed line into a list
    /// of lines to print. Every printed line passes through _output, which both the message handler
    /// and Run feed.
    /// </summary>
    public class HostSession : IDisposable
    {
        /// <summary>
        /// Lines waiting to be printed. Every read or write takes lock(_output), so a message that
        /// arrives after Run has copied and cleared the buffer stays there for the next call.
        /// </summary>
        private readonly List<string> _output = new List<string>();
        /// <summary>
        /// The last status line recorded for each measurement, so Status reports only changes.
        /// </summary>
        private readonly Dictionary<IMeasurement, string> _status = new Dictionary<IMeasurement, string>();

        /// <summary>Starts the mode; args as on the command line: --set Key=Value, --meas NAME.</summary>
        public HostSession(IEnumerable<string> args)
        {
            var settings = new Dictionary<string, string>();
            string measurement = null;
            var list = new List<string>(args);
            // Flags are read left to right. A flag given as the last argument has no value and is
            // skipped, and unknown arguments are ignored. A repeated --meas, or a repeated --set
            // of the same key, keeps the last one.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == "--set" && i + 1 < list.Count)
                {
                    // Splits at the first '=' only: --set A=b=c gives key A the value b=c, and
                    // --set A gives A an empty string.
                    string[] pair = list[++i].Split(new[] { '=' }, 2);
                    settings[pair[0]] = pair.Length > 1 ? pair[1] : "";
                }
                else if (list[i] == "--meas" && i + 1 < list.Count) measurement = list[++i];
                else if (list[i] == "--view") ShowView = true;
            }
            Platform = Platform.Start(settings);
            // The handler is subscribed before the application is built, so anything posted during
            // Initialize, BuildScpi or Start waits in _output until the first Run.
            Platform.Messages.MessagePosted += m => { lock (_output) _output.Add(m.ToString()); };
            App = new EMIReceiverApp();
            // measurement stays null when --meas is absent. The order matters: the SCPI tree is
            // built after Initialize and before Start, which recalls the power-on settings and
            // starts the current measurement.
            App.Initialize(null, measurement);
            App.BuildScpi();
            App.Start();
            View = new EMIReceiverView(InstrumentStyle.Default, App);
            ((SaveRecallService)InstrumentServiceProvider.GetService<ISaveRecallService>()).Screen = View;
            Menu = new MenuHost();
            // On this first call no measurement has a recorded line yet, so it only records the
            // starting status and prints nothing.
            Status();
        }

        public Platform Platform { get; }
        public EMIReceiverApp App { get; }
        public EMIReceiverView View { get; }
        public MenuHost Menu { get; }
        public bool ShowView { get; }

        /// <summary>Runs one input line and gives back what the host prints for it.</summary>
        public List<string> Run(string line)
        {
            // The first character picks the handler: ! for a key, = for a value entry, ~ for a
            // knob turn by a signed integer (~-3 passes -3 to Menu.Turn, while ~x throws
            // FormatException), and anything else is SCPI.
            string text = line.Trim();
            try
            {
                // Blank and # lines do nothing, but they still reach Status and the flush below,
                // which is how Main prints the start-up messages with Run("").
                if (text.Length == 0 || text.StartsWith("#")) { }
                else if (text.StartsWith("!")) Press(text.Substring(1).Trim());
                else if (text.StartsWith("=")) MenuAction(Menu.Enter(text.Substring(1).Trim()), "no active function");
                else if (text.StartsWith("~")) MenuAction(Menu.Turn(int.Parse(text.Substring(1).Trim(), CultureInfo.InvariantCulture)), "no active function");
                else
                {
                    // A null answer means the command produced no response; a query's text is
                    // printed like a message.
                    string answer = App.ScpiTree.Execute(text);
                    if (answer != null) lock (_output) _output.Add(answer);
                }
            }
            catch (ScpiException e)
            {
                // Posted through the platform's message service rather than printed here, so it
                // reaches the output through the MessagePosted handler, carrying the SCPI error
                // number.
                Platform.Messages.PostError(e.Number, e.Message);
            }
            catch (Exception e)
            {
                while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
                // The loop above has stripped the TargetInvocationException wrappers, so the
                // handler's own exception is named; for example, ~x prints error -200 with
                // FormatException and its message.
                Platform.Messages.PostError(-200, "Execution error; " + e.GetType().Name + ": " + e.Message);
            }
            // Runs after the command so that a change in a measurement's state or count appears
            // below the command's own output.
            Status();
            lock (_output)
            {
                // Copies and clears under one lock, so no line is printed twice or dropped between
                // the two steps.
                var printed = new List<string>(_output);
                _output.Clear();
                return printed;
            }
        }

        /// <summary>The status line: a measurement whose run state or count of measurements taken
        /// changed since the last line.</summary>
        private void Status()
        {
            foreach (IMeasurement m in App.AllMeasurements)
            {
                // For example "STATUS <name> <state>, measurement 3", with the state's enum name
                // lowercased; the count requires each measurement to be a MeasurementBase.
                string status = "STATUS " + m.Name + " " + m.State.ToString().ToLowerInvariant() + ", measurement " + ((MeasurementBase)m).MeasurementCount;
                if (_status.TryGetValue(m, out string last) && last == status) continue;
                // last is null only for a measurement seen for the first time, which is recorded
                // silently; later changes are printed.
                if (last != null) lock (_output) _output.Add(status);
                _status[m] = status;
            }
        }

        private void Press(string key)
        {
            // Key names match case-insensitively (!single works), but soft keys in the default
            // branch are passed on exactly as typed.
            switch (key.ToUpperInvariant())
            {
                // Front-panel keys go through the menu host together with the view's handler for
                // that key.
                case "MODE SETUP": Menu.PressFrontPanel(View.PressModeSetup); break;
                case "SAVE": Menu.PressFrontPanel(View.ShowSave); break;
                case "RECALL": Menu.PressFrontPanel(View.ShowRecall); break;
                case "RESTART": App.RestartMeas(); break;
                case "SINGLE": App.SingleMeas(); break;
                case "CONT": App.ContMeas(); break;
                case "MODE PRESET": InstrumentServiceProvider.GetService<IStateManager>().Preset(PresetType.Mode); break;
                case "BACK": Menu.Back(); break;
                // OK and CANCEL return here because MenuAction prints the menu itself; a false
                // result means no question was open.
                case "OK": MenuAction(Menu.Answer(true), "no question asked"); return;
                case "CANCEL": MenuAction(Menu.Answer(false), "no question asked"); return;
                default: MenuAction(Menu.Press(key), "no key \"" + key + "\" on this menu"); return;
            }
            // Direct keys end here, so the menu is shown after them too.
            PrintMenu();
        }

        private void MenuAction(bool done, string otherwise)
        {
            // Only a refused action gets the note in parentheses; the menu is printed either way.
            if (!done) lock (_output) _output.Add("(" + otherwise + ")");
            PrintMenu();
        }

        private void PrintMenu()
        {
            lock (_output) _output.AddRange(Menu.Render());
        }

        /// <summary>Shows the mode's view in a window until it is closed.</summary>
        public void RunWindow()
        {
            // The form starts at the view's current size; docking with Fill lets the view follow
            // later resizes.
            var form = new Form { Text = "EMI Receiver", ClientSize = View.Size };
            View.Dock = DockStyle.Fill;
            form.Controls.Add(View);
            // Blocks until the window is closed; Windows Forms needs the STA thread that Main
            // declares.
            Application.Run(form);
        }

        public void Dispose() { App.Dispose(); }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Disposal runs only after the input loop and any window, so the application lives for
            // the whole session.
            using (var session = new HostSession(args))
            {
                // Prints whatever was posted while starting, before the first input line is read.
                foreach (string line in session.Run("")) Console.WriteLine(line);
                string input;
                // Reads until end of input (ReadLine gives null), so a piped script ends the loop;
                // only then is the window shown, and only when --view was given.
                while ((input = Console.ReadLine()) != null)
                    foreach (string line in session.Run(input)) Console.WriteLine(line);
                if (session.ShowView) session.RunWindow();
            }
            return 0;
        }
    }
}
