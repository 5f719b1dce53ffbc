namespace App.Outline
{
    /// <summary>
    /// One entry of the process image: its index and key, the slave label, an optional address
    /// range and the key it is sorted by.
    /// </summary>
    internal class ProcessEntry
    {
        public ushort Index { get; set; }

        public string Key { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool IsEnabled { get; set; }

        public uint StartAddress { get; set; }

        public uint EndAddress { get; set; }

        public bool IsRanged { get; set; }

        public uint RangeStart { get; set; }

        public uint RangeEnd { get; set; }

        public uint SortKey { get; set; }
    }
}
