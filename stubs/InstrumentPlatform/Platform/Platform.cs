// Stand-in for the instrument the host runs on: its platform database (the receiver's settings,
// overridable with --set Key=Value), its service container and folders. Not part of the mode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.SA.InstInterfaces;

namespace InstrumentPlatform
{
    public class Platform
    {
        /// <summary>The receiver's defaults: every measurement present, a signal at 1 GHz.</summary>
        public static readonly IDictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { "FreqMin", 2.0 }, { "FreqMax", 26.5e9 }, { "SpanMax", 26.5e9 },
            { "ApdAvailable", true }, { "TdscFpga", true }, { "EMCSupportAvail", true },
            { "SweepTimeDefault", 0.1 }, { "RFInputACCoupling", true }, { "ProductFamily", "E7774A" },
            { "AttenIsAvailable", true }, { "RFInputPowerRangingAvailable", false },
            { "SignalFrequency", 1e9 }, { "SignalLevel", -40.0 }, { "NoiseFloor", -100.0 },
            { "Identity", "Stand-in Instruments,EMI Receiver Host,000001,1.0" },
            { "StateFolder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ModeHost") },
        };

        public static Platform Current { get; private set; }

        public Hashtable Database { get; } = new Hashtable();
        public MessageService Messages { get; } = new MessageService();
        public ApplicationContainer Container { get; } = new ApplicationContainer();
        public Dictionary<string, int> UserPort { get; } = new Dictionary<string, int>();

        /// <summary>Builds the platform from the defaults and the overrides and registers its
        /// services; values are typed like the default they replace.</summary>
        public static Platform Start(IDictionary<string, string> overrides)
        {
            var platform = new Platform();
            foreach (var pair in Defaults) platform.Database[pair.Key] = pair.Value;
            if (overrides != null)
                foreach (var pair in overrides)
                {
                    object old = platform.Database[pair.Key];
                    platform.Database[pair.Key] = old is double ? double.Parse(pair.Value, CultureInfo.InvariantCulture)
                        : old is bool ? (object)bool.Parse(pair.Value) : pair.Value;
                }
            Directory.CreateDirectory(platform.StateFolder);
            InstrumentServiceProvider.Clear();
            InstrumentServiceProvider.Register<IMessageService>(platform.Messages);
            InstrumentServiceProvider.Register<ISAResourceManagerFactory>(new SAResourceManagerFactory());
            InstrumentServiceProvider.Register<IApplicationContainer>(platform.Container);
            var saveRecall = new Agilent.SA.Application.SaveRecallService(platform);
            InstrumentServiceProvider.Register<Agilent.SA.Application.ISaveRecallService>(saveRecall);
            InstrumentServiceProvider.Register<IStateManager>(new Agilent.SA.Application.StateManager(platform));
            Current = platform;
            return platform;
        }

        public string StateFolder { get { return (string)Database["StateFolder"]; } }
        public double Get(string key) { return Convert.ToDouble(Database[key], CultureInfo.InvariantCulture); }
        public bool Flag(string key) { return Database[key] is bool b && b; }

        /// <summary>A path as the instrument's file system takes it: relative to the state folder,
        /// with Windows separators turned into this system's.</summary>
        public string ResolvePath(string path)
        {
            string p = path.Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(p) ? p : Path.Combine(StateFolder, p);
        }

        public Agilent.SA.Application.ApplicationBase Application
        {
            get { return Container.CurrentApplication as Agilent.SA.Application.ApplicationBase; }
        }
    }
}
