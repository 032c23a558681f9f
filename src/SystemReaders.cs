namespace TorveDor
{
    using System;
    using System.Diagnostics;
    using System.Windows.Media;
    using Microsoft.Win32;

    public static class CpuUsageReader
    {
        private static PerformanceCounter counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        private static DateTime lastRead;
        private static double usage;

        /// <summary>
        /// The share of processor time in use, from 0 to 1.
        /// </summary>
        public static double GetUsage()
        {
            // The counter measures between two reads, so it is read at most once a second.
            if ((DateTime.Now - lastRead).TotalMilliseconds >= 1000)
            {
                usage = Math.Min(1, counter.NextValue() / 100);
                lastRead = DateTime.Now;
            }
            return usage;
        }
    }

    public static class WindowsAccentColor
    {
        /// <summary>
        /// The accent colour that Windows keeps for the user. It is the same for every layer.
        /// </summary>
        public static Color GetColor(ref EngineComponents.Layer layer)
        {
            // Stored as a DWORD in the order alpha, blue, green, red.
            var abgr = (int)(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\DWM", "AccentColor", 0) ?? 0);
            return Color.FromArgb((byte)(abgr >> 24), (byte)abgr, (byte)(abgr >> 8), (byte)(abgr >> 16));
        }
    }
}
