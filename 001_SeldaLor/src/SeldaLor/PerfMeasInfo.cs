/*
 * Data holders for performance measurement: a measurement's name, bin count and frequency; its
 * current, minimum, maximum and average tick values; and a histogram of bin counts together with
 * minimum and maximum ticks.
 */
using EcResources;

namespace SeldaLor
{
    public class PerfMeasInfo
    {
        #region PUBLIC PROPERTIES
        public string Name { get; set; }
        public uint BinCount { get; set; }
        public ulong Frequency { get; set; }
        #endregion
    }

    public class PerfMeasValue
    {
        #region PUBLIC PROPERTIES
        public ulong CurrTicks { get; set; }
        public ulong MinTicks { get; set; }
        public ulong MaxTicks { get; set; }
        public ulong AvgTicks { get; set; }

        #endregion
    }

    public class PerfMeasHisto
    {
        #region PUBLIC PROPERTIES
        public uint[] Bins { get; set; }
        public ulong MinTicks { get; set; }
        public ulong MaxTicks { get; set; }
        #endregion
    }
}
