using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModeHost;

namespace Agilent.SA.EMIReceiver.Tests
{
    /// <summary>Starts the mode the way the host example does, in a state folder of its own.</summary>
    public static class Host
    {
        public static HostSession Start(params string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), "modehost-tests", Guid.NewGuid().ToString("N"));
            return new HostSession(new[] { "--set", "StateFolder=" + folder }.Concat(args));
        }

        /// <summary>Runs the lines and returns everything the host printed.</summary>
        public static List<string> Lines(this HostSession host, params string[] lines)
        {
            return lines.SelectMany(host.Run).ToList();
        }

        public static string Answer(this HostSession host, string query) { return host.Run(query).Single(); }
    }
}
