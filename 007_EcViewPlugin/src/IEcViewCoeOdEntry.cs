namespace EcViewPlugin
{
    /// <summary>
    /// One CoE object dictionary entry; values of its subentries are live reads.
    /// </summary>
    public interface IEcViewCoeOdEntry
    {
        /// <summary>
        /// Name of entry.
        /// </summary>
        string GetName();

        /// <summary>
        /// Index of entry.
        /// </summary>
        uint GetIndex();

        /// <summary>
        /// All data of subentries. Live values are read from device.
        /// </summary>
        IEcViewCoeOdSubEntry[] GetSubEntries();
    }
}
