/*
 * Plain data holders for the recorder: its run state and counters, the size figures of its memory,
 * and the description of one recorded variable.
 */
namespace SeldaLor
{
    public class RecorderInfo
    {
        public bool Started;
        public ulong Cycles;
        public uint Triggers;
    }

    public class RecorderMemoryInfo
    {
        public uint CycleCount;
        public uint DataEntrySize;
        public uint VariablesCount;
    }

    /// <summary>
    /// Besides its public description, each variable carries an opaque object that only code in
    /// this assembly can get or set.
    /// </summary>
    public class RecorderVariable {
        private object m_adapter;
        internal object GetValue() {
            return this.m_adapter;
        }
        internal void SetValue(object value) {
            this.m_adapter = value;
        }

        #region PUBLIC PROPERTIES
        public string Name { get; set; }
        public string DataType { get; set; }
        public uint Offset { get; set; }
        public uint Size { get; set; }
        #endregion
    }
}
