using System;

namespace EcViewPlugin
{
    /// <summary>
    /// Representation of a PDO Entry in the PDO Assignment Object (e.g. 0x1604, 0x1A04).
    /// Not all data is available in both cases.
    /// </summary>
    public interface IEcViewPdoEntry
    {
        /// <summary>
        /// Name of the PDO Entry.
        /// </summary>
        string GetName();

        /// <summary>
        /// Comment. Note: Currently can not be provided. Will always be empty string.
        /// </summary>
        string GetComment();

        /// <summary>
        /// Datatype name of the PDO Entry, e.g. 'USINT', 'REAL' or e.g. 'MY_STRUCT'.
        /// </summary>
        string GetDataType();

        /// <summary>
        /// Object index of the PDO Entry.
        /// </summary>
        uint GetIndex();

        /// <summary>
        /// Object subindex of the PDO Entry.
        /// </summary>
        uint GetSubIndex();

        /// <summary>
        /// Size of PDO Entry value in bits.
        /// </summary>
        uint GetBitSize();
    }
}
