/*
 * Master status snapshot with no behaviour of its own. It holds slave counts, state flags, frame
 * counters, and actual, minimum and maximum throughput figures, all as public fields filled in by
 * the caller.
 */
namespace SeldaLor
{
    public class MasterInfo
    {
        public uint NumOfBusSlaves;
        public uint NumOfCfgSlaves;
        public uint NumOfDcSlaves;
        public bool DcInSync;
        public bool TopologyOk;
        public bool LinkConnected;
        public bool SlavesInMasterState;
        public uint NumOfTxFrames;
        public uint NumOfLostFrames;
        public uint NumOfCyclicFrames;
        public uint NumOfAcyclicFrames;
        public uint SubIndex0;
        public uint BytesPerSecondAct;
        public uint BytesPerSecondMin;
        public uint BytesPerSecondMax;
        public uint BytesPerCycleAct;
        public uint BytesPerCycleMin;
        public uint BytesPerCycleMax;
        public uint CycleTime;
    }
}
