namespace App.Outline
{
    /// <summary>
    /// One entry of the process image: its index and key, the slave label, an optional address
    /// range and the key it is sorted by.
    /// </summary>
    internal class ProcessEntry
    {
        public ushort Index { get; set; }

        /// <summary>
        /// The id (decimal text) of the cyclic task the entry runs in; the same value as Comment,
        /// which the cyclic task editor uses.
        /// </summary>
        public string Key
        {
            get { return this.Comment; }
            set { this.Comment = value; }
        }

        /// <summary>
        /// The same value as Name.
        /// </summary>
        public string Label
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public string Name { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Whether the entry uses fixed image offsets (StartAddress for the inputs, EndAddress for
        /// the outputs, in bytes).
        /// </summary>
        public bool IsEnabled { get; set; }

        public uint StartAddress { get; set; }

        public uint EndAddress { get; set; }

        /// <summary>
        /// The same value as IsEnabled.
        /// </summary>
        public bool IsRanged
        {
            get { return this.IsEnabled; }
            set { this.IsEnabled = value; }
        }

        /// <summary>
        /// The same value as StartAddress.
        /// </summary>
        public uint RangeStart
        {
            get { return this.StartAddress; }
            set { this.StartAddress = value; }
        }

        /// <summary>
        /// The same value as EndAddress.
        /// </summary>
        public uint RangeEnd
        {
            get { return this.EndAddress; }
            set { this.EndAddress = value; }
        }

        public uint SortKey { get; set; }
    }
}
