using System.Collections.Generic;

namespace SeldaLor
{
    /// <summary>
    /// Wrapper class to access all diagnosis functions for performance monitoring of an EtherCAT device
    /// </summary>
    public class EcDeviceDiagPerformance
    {

        #region Members

        /// <summary>
        /// Every device call goes through this device's master unit.
        /// </summary>
        readonly EcDevice ParentDevice;

        uint _moduleCount;
        List<PerfMeasValue> _perfMeasValues;
        List<PerfMeasHisto> _perfMeasHistos;
        private List<PerfMeasInfo> _perfMeasInfos;

        List<PerfMeasValue> _perfMeasValuesARM;
        List<PerfMeasHisto> _perfMeasHistosARM;


        #endregion

        #region Properties

        /// <summary>
        /// Mapping of performance mesaurement objects
        /// </summary>
        public List<PerfMeasInfo> PerfMeasInfos
        {
            get { return _perfMeasInfos; }
            set { _perfMeasInfos = value; }
        }

        /// <summary>
        /// Mapping of measured performance tacts
        /// </summary>
        public List<PerfMeasValue> PerfMeasValues
        {
            get { return _perfMeasValuesARM; }
            set { _perfMeasValuesARM = value; }
        }

        /// <summary>
        /// Mapping of measured histograms
        /// </summary>
        public List<PerfMeasHisto> PerfMeasHistos
        {
            get { return _perfMeasHistosARM; }
            set { _perfMeasHistosARM = value; }
        }

        public List<MasterJob> MasterJobs { get; set; }

        #endregion

        #region ctor

        private EcDeviceDiagPerformance(EcDevice device)
        {
            ParentDevice = device;
            PerfMeasInfos = new List<PerfMeasInfo>();
            PerfMeasValues = new List<PerfMeasValue>();
            PerfMeasHistos = new List<PerfMeasHisto>();
            MasterJobs = new List<MasterJob>();
        }

        /// <summary>
        /// Create an instance of the <see cref="EcDeviceDiagPerformance"/> class.
        /// </summary>
        /// <param name="device">Reference of the device which contains the performance objects.</param>
        /// <returns>A new instance of the class or <c>null</c>.</returns>
        public static EcDeviceDiagPerformance Create(EcDevice device)
        {
            // Returns null instead of throwing when no device is given, so callers must check the
            // result.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, nameof(device))) { return null; }
            return new EcDeviceDiagPerformance(device);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Request current performance measurands and rebuild the list of master jobs.
        /// </summary>
        /// <returns><c>false</c> on failure.</returns>

        public bool UpdatePerfInfo()
        {
            _moduleCount = PerfMeasGetNumOf();
            // Zero measurements counts as failure and leaves all published lists untouched.
            if (_moduleCount == 0) { return false; }
            // PerfMeasInfos is replaced here even when the raw read below fails, so infos can be
            // newer than the published values.
            PerfMeasInfos = PerfMeasGetInfo(_moduleCount);
            if (PerfMeasInfos == null || PerfMeasInfos.Count == 0) { return false; }

            // The bin count of the first entry is used for every measurement. The raw results land
            // in the private lists first and are only published after the non-empty check, so a
            // failed read keeps the previously published values and histograms.
            if (GetPerfMeasGetRaw(_moduleCount, PerfMeasInfos[0].BinCount, out _perfMeasValues, out _perfMeasHistos))
            {
                if (_perfMeasValues == null || _perfMeasValues.Count == 0) { return false; }
                PerfMeasValues = _perfMeasValues;
                PerfMeasHistos = _perfMeasHistos;

                // Rebuilt only after infos, values and histograms come from the same update,
                // because the jobs index all three by position.
                MasterJobs = FillAllMasterJobs();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one job per info entry, taking the values and histogram at the same index. Tick
        /// counts become microseconds as ticks * 1e6 / Frequency, rounded to one decimal: 2500
        /// ticks at 25,000,000 Hz gives 100.0.
        /// </summary>
        List<MasterJob> FillAllMasterJobs()
        {
            List<MasterJob> masterJobs = new List<MasterJob>();
            // The loop bound comes from the infos, so the value list is expected to hold at least
            // as many entries.
            for (int i = 0; i < PerfMeasInfos.Count; i++)
            {
                // Without histograms, MinTicks and MaxTicks fall back to 0 and Bins stays null.
                // The name is trimmed before the distance marker is searched, so padding cannot
                // hide or fake it.
                MasterJob cycleData = new MasterJob
                {
                    Name = PerfMeasInfos[i].Name.Trim(),
                    IsDistance = (PerfMeasInfos[i].Name.Trim().Contains(EcResources.Resources.Distance)),
                    MinTicks = PerfMeasHistos?[i].MinTicks ?? 0,
                    MaxTicks = PerfMeasHistos?[i].MaxTicks ?? 0,
                    Bins = PerfMeasHistos?[i].Bins,
                    Frequency = PerfMeasInfos[i].Frequency,
                    AvgValue = System.Math.Round((PerfMeasValues[i].AvgTicks * 1e6 / PerfMeasInfos[i].Frequency), 1),
                    MinValue = System.Math.Round((PerfMeasValues[i].MinTicks * 1e6 / PerfMeasInfos[i].Frequency), 1),
                    MaxValue = System.Math.Round((PerfMeasValues[i].MaxTicks * 1e6 / PerfMeasInfos[i].Frequency), 1)
                };

                masterJobs.Add(cycleData);
            }

            return masterJobs;
        }


        /// <summary>
        /// Get the number of performance mesaurement objects 
        /// </summary>
        /// <returns>the number of performance mesaurement objects</returns>

        public uint PerfMeasGetNumOf()
        {
            return ParentDevice.GetMasterUnit().GetDiagnosticCounter();
        }

        /// <summary>
        /// Get mapping information of the performance mesaurement objects
        /// </summary>
        /// <param name="numOf">The number of obtained performance mesaurement object elements are stored in the lowest USINT element of the object information</param>
        /// <returns>list with values</returns>

        public List<PerfMeasInfo> PerfMeasGetInfo(uint numOf)
        {
            return ParentDevice.GetMasterUnit().GetPerfMeasurements(numOf);
        }

        /// <summary>        
        /// Get all measured performance tacts and Histogramm
        /// </summary>
        /// <param name="numOf">The number of obtained performance mesaurement object elements are stored in the lowest USINT element of the object information</param>
        /// <param name="binCount">The number of Bins</param>
        /// <param name="perfMeasValues">List of performance measurement objects</param>
        /// <param name="perfMeasHisto">List of performance measurement Histogramm objects</param>
        /// <returns><c>false</c> on failure.</returns>

        public bool GetPerfMeasGetRaw(uint numOf, uint binCount, out List<PerfMeasValue> perfMeasValues,
            out List<PerfMeasHisto> perfMeasHisto)
        {
            return ParentDevice.GetMasterUnit().ReadPerfMeasurements(numOf, binCount, out perfMeasValues, out perfMeasHisto);
        }

        /// <summary>
        /// Reset all performance tacts and histogramm to default
        /// </summary>

        public void PerfMeasReset()
        {
            // Clears the counters on the device only; the lists and jobs held here stay until the
            // next update.
            ParentDevice.GetMasterUnit().ResetPerfMeasurements();
        }

        #endregion

        #region classes

        /// <summary>
        /// One display row per measurement, with the values converted to microseconds and the
        /// histogram kept in raw ticks.
        /// </summary>
        public class MasterJob
        {
            public string Name { get; set; }
            public bool IsDistance { get; set; }

            public double AvgValue { get; set; }
            public double MinValue { get; set; }
            public double MaxValue { get; set; }

            public ulong MinTicks { get; set; }
            public ulong MaxTicks { get; set; }
            public uint[] Bins { get; set; }

            public ulong Frequency { get; set; }
        }

        #endregion
    }
}
