// Stand-in for the receiver hardware: a noise floor plus one signal whose frequency and level are
// platform settings (dBm), seen through a resolution bandwidth. Scans, meter readings and
// preselector centring are computed from it.
using System;
using System.Linq;

namespace InstrumentPlatform
{
    public static class Receiver
    {
        public const double DefaultRbw = 120e3;

        /// <summary>The level in dBm at a frequency: noise and the signal add in power.</summary>
        public static double LevelAt(double frequency, double rbw = DefaultRbw)
        {
            Platform p = Platform.Current;
            double offset = (frequency - p.Get("SignalFrequency")) / Math.Max(rbw, 1);
            double signal = Math.Pow(10, p.Get("SignalLevel") / 10) * Math.Exp(-4 * Math.Log(2) * offset * offset);
            return 10 * Math.Log10(Math.Pow(10, p.Get("NoiseFloor") / 10) + signal);
        }

        /// <summary>The receiver's user port lines, as the LISN control sets them.</summary>
        public static System.Collections.Generic.Dictionary<string, int> UserPort { get { return Platform.Current.UserPort; } }

        /// <summary>Noise seen in a scan: up to 2 dB either way, the same at the same frequency.</summary>
        private static double Ripple(double frequency)
        {
            unchecked
            {
                ulong z = (ulong)(long)Math.Round(frequency) + 0x9E3779B97F4A7C15UL;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                z ^= z >> 31;
                return (z % 40001) / 10000.0 - 2;
            }
        }

        public static double[] Frequencies(double start, double stop, int points)
        {
            return Enumerable.Range(0, points).Select(i => points == 1 ? start : start + (stop - start) * i / (points - 1)).ToArray();
        }

        /// <summary>A scan: each point takes the strongest level within its bin, so the signal is
        /// seen even when it falls between points.</summary>
        public static double[] Scan(double[] frequencies, double rbw = DefaultRbw)
        {
            double signal = Platform.Current.Get("SignalFrequency");
            double bin = frequencies.Length > 1 ? Math.Abs(frequencies[1] - frequencies[0]) : rbw;
            return frequencies.Select(f => Math.Abs(f - signal) <= bin / 2 ? LevelAt(signal, rbw) : LevelAt(f, rbw) + Ripple(f)).ToArray();
        }

        /// <summary>The preselector tuning that puts its passband on the frequency (Hz offset).</summary>
        public static double PreselectorAdjust(double frequency) { return Math.Round(frequency * 1e-4 % 7e5 / 1e3) * 1e3; }
    }
}
