// Stand-in for the host framework's own settings and commands: the parameters every mode finds in
// its dictionary (platform database, impedance, frequencies, input coupling, amplitude corrections,
// display switches) and the host-level SCPI commands (*IDN?, *RST, :SYSTem:PRESet, :CONFigure,
// :INITiate, :ABORt, :FORMat, :MMEMory), with the state manager and save/recall service behind them.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using InstrumentPlatform;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    internal static class FrameworkParameters
    {
        public static void AddTo(DataDictionary d)
        {
            Platform p = Platform.Current;
            d.Add("PlatformDatabase", p.Database);
            d.Add("Impedance", new ImpedanceParameter { Key = "Impedance", DefaultValue = 50, Value = 50, MinValue = 1 });
            foreach (string key in new[] { "Center Frequency UI", "Start Frequency", "Stop Frequency" })
                d.Add(key, NewFrequency(key, p));
            d.Add("Input Coupling", new EnumParameter<InputCoupling>(true) { Key = "Input Coupling", DefaultValue = InputCoupling.DC, Value = InputCoupling.DC });
            foreach (string key in new[] { "DisplayEnable", "Global Center Frequency", "Global EMC Standard", "EMIPreselectorState" })
                d.Add(key, new BooleanParameter { Key = key, DefaultValue = key == "DisplayEnable", Value = key == "DisplayEnable" });
            // What a mode declares supported stays so through a preset.
            foreach (string key in new[] { "GlobalCenterFrequencySupported", "GlobalEMCStandardSupported" })
                d.Add(key, new BooleanParameter { Key = key, SaveRecallType = SaveRecallType.None });
            d.Add("Preselector Adjust", new FrequencyParameter { Key = "Preselector Adjust", MinValue = -1e9, MaxValue = 1e9 });
            d.Add("TraceAnnotSupport", new EnumParameter<KeyState>(true) { Key = "TraceAnnotSupport" });
            d.Add("NoiseCorrections", new OnOffParameter { Key = "NoiseCorrections" });
            d.Add("PhaseNoiseCompensation", new OnOffParameter { Key = "PhaseNoiseCompensation" });
            AddCorrections(d);
        }

        public static FrequencyParameter NewFrequency(string key, Platform p)
        {
            double value = key == "Start Frequency" ? 30e6 : key == "Stop Frequency" ? 1e9 : p.Get("SignalFrequency");
            return new FrequencyParameter { Key = key, MinValue = p.Get("FreqMin"), MaxValue = p.Get("FreqMax"), DefaultValue = value, Value = value };
        }

        /// <summary>Amplitude corrections: eight tables with their on/off states, the antenna unit
        /// of the correction in use and of a correction group, and the remote commands.</summary>
        private static void AddCorrections(DataDictionary d)
        {
            var ext = ScpiExtender.Current;
            var apply = new BooleanParameter { Key = "AmpcorApplyCorrections", DefaultValue = true, Value = true };
            var states = new BooleanParameterArray { Key = "AmpcorState", Size = 8 };
            var antenna = new EnumParameter<AntennaUnit>(true) { Key = "AmpcorAntennaUnit" };
            var selected = new IntParameter { Key = "AmpcorSelected", MinValue = 1, MaxValue = 8, DefaultValue = 1, Value = 1 };
            foreach (object o in new object[] { apply, states, antenna, selected,
                new EnumParameter<AntennaUnit>(true) { Key = "AmpcorAntennaFactorState", SaveRecallType = SaveRecallType.None },
                new BooleanParameter { Key = "AmpcorGroupState" }, new EnumParameter<AntennaUnit>(true) { Key = "AmpcorGroupAntennaUnit" },
                new EnumParameterArray<AntennaUnit>(null, true) { Key = "AmpcorGroupRangeAntUnit", Size = 8 },
                new BooleanParameter { Key = "AmpcorTableEditorState" }, new BooleanParameter { Key = "AmpcorGroupTableEditorState" } })
                d.Add(o is Keysight.SA.Data.IDataObject x ? x.Key : ((IParameterArray)o).Key, o);
            ext.SetScpiCommand(apply, "[:SENSe]:CORRection:CSET:ALL[:STATe]");
            ext.SetScpiCommand(states, "[:SENSe]:CORRection:CSET<8>[:STATe]");
            ext.SetScpiCommand(antenna, "[:SENSe]:CORRection:CSET:ANTenna[:UNIT]");
        }
    }

    internal static class HostCommands
    {
        private enum FormatName { [ScpiName("ASCii")] Ascii, [ScpiName("INTeger")] Integer, [ScpiName("REAL")] Real }

        public static void Add(ApplicationBase app, ScpiTree tree)
        {
            Query(tree, "*IDN", () => app.HasCustomIdn ? app.CustomIdn : (string)Platform.Current.Database["Identity"]);
            Command(tree, "*RST", () => InstrumentServiceProvider.GetService<IStateManager>().Preset(PresetType.Ieee));
            Command(tree, ":SYSTem:PRESet", () => InstrumentServiceProvider.GetService<IStateManager>().Preset(PresetType.Mode));
            foreach (IMeasurement m in app.AllMeasurements)
            {
                IMeasurement meas = m;
                Command(tree, ":CONFigure:" + m.ScpiName, () => { app.CurrentMeasurement = meas; meas.AbortAndRestart(true); });
            }
            Query(tree, ":CONFigure", () => app.CurrentMeasurement.ScpiName);
            Command(tree, ":INITiate:RESTart", app.RestartMeas);
            Command(tree, ":INITiate:PAUSe", app.RunDoPause);
            Command(tree, ":INITiate:RESume", app.RunDoResume);
            Command(tree, ":ABORt", app.DoAbort);
            AddFormat(app, tree);
            var file = new StringDataElement("");
            var fileParam = new StringParameter(file, 260);
            tree.AddNodeToRoot(":MMEMory:STORe:STATe", new ScpiCommand(new ScpiParameter[] { fileParam },
                new CommandUIAction(new Action<string>(f => app.SaveState(0, Platform.Current.ResolvePath(f), FileType.State)), null, file)), null);
            tree.AddNodeToRoot(":MMEMory:LOAD:STATe", new ScpiCommand(new ScpiParameter[] { fileParam },
                new CommandUIAction(new Action<string>(f => app.LoadState(Platform.Current.ResolvePath(f))), null, file)), null);
            var table = new IntDataElement(1);
            tree.AddNodeToRoot(":MMEMory:LOAD:CORRection", new ScpiCommand(new ScpiParameter[] { new DecimalNumericParameter(table), fileParam },
                new CommandUIAction(new Action<int, string>((t, f) => ((CorrectionDataSerializer)app.DataSerializers[DataContainerType.Collection]).Import(t, f)), null, table, file)), null);
        }

        private static void Command(ScpiTree tree, string path, Action action)
        {
            tree.Root.AddChild(path, new ScpiCommand(null, new CommandUIAction(action)), null);
        }

        private static void Query(ScpiTree tree, string path, Func<string> answer)
        {
            var text = new StringDataElement("");
            tree.Root.AddChild(path, null, new ScpiQuery(null, new QueryUIAction(answer, text), new RawText(text)));
        }

        /// <summary>Answers a string as it is, without quotes.</summary>
        private class RawText : ScpiParameter
        {
            public RawText(DataElement e) : base(e) { }
            public override void Parse(ScpiArguments args) { }
            public override string Format() { return Convert.ToString(DataElement.Value, CultureInfo.InvariantCulture); }
        }

        /// <summary>:FORMat[:DATA] ASCii | INTeger,32 | REAL,32 | REAL,64 and :FORMat:BORDer NORMal | SWAPped.</summary>
        private static void AddFormat(ApplicationBase app, ScpiTree tree)
        {
            var name = new EnumDataElement(FormatName.Ascii);
            var bits = new IntDataElement(0);
            var nameParam = new EnumParameter(name);
            var bitsParam = new DecimalNumericParameter(bits) { IsOptional = true };
            Action<FormatName, int> set = (n, b) =>
                app.DataFormatType.Value = n == FormatName.Ascii ? DataFormatType.Ascii : n == FormatName.Integer ? DataFormatType.Int
                    : b == 32 ? DataFormatType.Float : DataFormatType.Double;
            var answer = new StringDataElement("");
            Func<string> get = () =>
            {
                switch ((DataFormatType)app.DataFormatType.Value)
                {
                    case DataFormatType.Int: return "INT,32";
                    case DataFormatType.Float: return "REAL,32";
                    case DataFormatType.Double: return "REAL,64";
                    default: return "ASC,8";
                }
            };
            tree.AddNodeToRoot(":FORMat[:DATA]", new ScpiCommand(new ScpiParameter[] { nameParam, bitsParam }, new CommandUIAction(set, null, name, bits)),
                new ScpiQuery(null, new QueryUIAction(get, answer), new RawText(answer)));
            ScpiExtender.Current.SetScpiCommand(app.ByteOrder, ":FORMat:BORDer");
        }
    }

    public interface ISaveRecallService
    {
        string ScreenImageTempFilePath { get; }
        void DoSaveScreenImageToFile(ref string path, bool allAreas, bool unused);
    }

    public interface ISaveRecallUI
    {
        void Register(SaveRecallPanelType type, string applicationName, SoftPanelActivationInfo panel);
    }

    /// <summary>Saves the screen image and keeps the save and recall menus each mode registers.</summary>
    public class SaveRecallService : ISaveRecallService, ISaveRecallUI
    {
        private readonly Platform _platform;
        public SaveRecallService(Platform platform) { _platform = platform; }

        public Hashtable Registered { get; } = new Hashtable();
        /// <summary>The control the host shows; the screen image is drawn from it.</summary>
        public Control Screen { get; set; }
        public string ScreenImageTempFilePath { get { return System.IO.Path.Combine(_platform.StateFolder, "screen.png"); } }

        public void DoSaveScreenImageToFile(ref string path, bool allAreas, bool unused)
        {
            if (Screen == null) return;
            using (var image = new Bitmap(Math.Max(1, Screen.Width), Math.Max(1, Screen.Height)))
            {
                Screen.DrawToBitmap(image, new Rectangle(0, 0, image.Width, image.Height));
                image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public void Register(SaveRecallPanelType type, string applicationName, SoftPanelActivationInfo panel) { Registered[type + ":" + applicationName] = panel; }
    }

    public class StateManager : IStateManager
    {
        private readonly Platform _platform;
        public StateManager(Platform platform) { _platform = platform; }

        public void Preset(PresetType type)
        {
            ApplicationBase app = _platform.Application;
            if (type == PresetType.ModeRestore) app.RestoreModeDefaults();
            else app.Preset(type == PresetType.Ieee);
        }
    }
}

namespace Agilent.SA.Serialize
{
    public interface IDataSerializer
    {
        void LoadData();
    }

    /// <summary>Reads amplitude-correction tables (frequency, amplitude per line) into the
    /// application's correction tables; a bare file name is taken from FolderDirectory.</summary>
    public class CorrectionDataSerializer : IDataSerializer
    {
        public IDataDictionary DataDictionary { get; set; }
        public virtual string FolderDirectory { get { return System.IO.Path.Combine(Platform.Current.StateFolder, "Ampcor"); } }
        public virtual string LastFilePath { get; set; }
        public double[][] Tables { get; } = Enumerable.Range(0, 8).Select(i => new double[0]).ToArray();

        public void LoadData() { }

        public void Import(int table, string file)
        {
            string path = System.IO.Path.GetFileName(file) == file ? System.IO.Path.Combine(FolderDirectory, file) : file;
            path = Platform.Current.ResolvePath(path);
            Tables[table - 1] = System.IO.File.ReadAllLines(path).Where(l => l.Trim().Length > 0)
                .SelectMany(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture))).ToArray();
            LastFilePath = path;
            InstrumentServiceProvider.GetService<IMessageService>()?.PostAdvisoryMsg("Amplitude correction " + table + " loaded from " + path);
        }
    }
}
