using System;

namespace TelveLix.LidarViewerLib
{
    /// <summary>
    /// A fixed 256-entry gradient of 0x00RRGGBB colours. Tables come in pairs: an even table runs
    /// through its ramp's colours, the next odd table runs through them backwards.
    /// </summary>
    public class StaticColorGradientTable : ColorGradientTable
    {
        private static readonly uint[][] s_ramps =
        {
            new uint[] { 0x000000, 0xFFFFFF },                               // grey
            new uint[] { 0x0000FF, 0x00FFFF, 0x00FF00, 0xFFFF00, 0xFF0000 }, // rainbow
            new uint[] { 0x000000, 0xFF0000, 0xFFFF00, 0xFFFFFF },           // heat
            new uint[] { 0x0000FF, 0xFFFFFF, 0xFF0000 },                     // blue-white-red
            new uint[] { 0x006400, 0x9ACD32, 0x8B4513, 0xFFFFFF },           // terrain
            new uint[] { 0x000000, 0x0000FF, 0x00FFFF, 0xFFFFFF },           // ice
            new uint[] { 0x400040, 0x0000C0, 0x008080, 0x40C040, 0xFFFF00 }, // purple-yellow
            new uint[] { 0x00FF00, 0xFFFF00, 0xFF0000 },                     // green-red
            new uint[] { 0x0000FF, 0xFFFF00 },                               // blue-yellow
            new uint[] { 0xFF00FF, 0x00FFFF },                               // magenta-cyan
            new uint[] { 0x000000, 0x00FF00 }                                // black-green
        };

        public StaticColorGradientTable(int table)
            : base(256)
        {
            uint[] ramp = s_ramps[table / 2];
            int segments = ramp.Length - 1;

            for (int i = 0; i < NumberOfEntries; ++i)
            {
                double t = (double)(table % 2 == 0 ? i : NumberOfEntries - 1 - i) / (NumberOfEntries - 1) * segments;
                int k = Math.Min((int)t, segments - 1);
                double f = t - k;
                uint colour = 0;

                // blend each channel of the two colours around t
                for (int shift = 0; shift <= 16; shift += 8)
                {
                    double from = (ramp[k] >> shift) & 0xFF;
                    double to = (ramp[k + 1] >> shift) & 0xFF;
                    colour |= (uint)Math.Round(from + (to - from) * f) << shift;
                }

                m_entries[i] = colour;
            }
        }
    }
}
