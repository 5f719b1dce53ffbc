using System;

namespace EcViewPlugin
{
    /// <summary>
    /// Address plus bit offset locate the entry bit-exactly.
    /// </summary>
    public interface IEcViewCopyLinkEntry
    {
        /// <summary>
        /// The logical start address of the entry.
        /// </summary>
        uint GetAddress();

        /// <summary>
        /// The bit offset within the logical byte of the entry.
        /// </summary>
        uint GetBitOffset();

        /// <summary>
        /// PDO identifiers are nullable and may be absent for an entry.
        /// </summary>
        Nullable<uint> GetPdoIndex();
        Nullable<uint> GetPdoEntryIndex();
        Nullable<uint> GetPdoEntrySubIndex();
    }
}
