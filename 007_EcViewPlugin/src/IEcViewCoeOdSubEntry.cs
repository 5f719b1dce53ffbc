using System;

namespace EcViewPlugin
{
    /// <summary>
    /// Min, max and value share one result type, so callers can compare them directly. Enum values,
    /// min and max may each be null.
    /// </summary>
    public interface IEcViewCoeOdSubEntry
    {
        /// <summary>
        /// Name of subentry.
        /// </summary>
        string GetName();

        /// <summary>
        /// Subindex of entry.
        /// </summary>
        uint GetSubIndex();

        /// <summary>
        /// Datatype name of subentry, e.g. 'USINT', 'REAL' or e.g. 'MY_STRUCT'.
        /// </summary>
        string GetDataType();

        /// <summary>
        /// Value of subentry. Live value is read from device. Can be null.
        /// </summary>
        object GetValue();

        /// <summary>
        /// Size of value in bits.
        /// </summary>
        uint GetBitSize();

        /// <summary>
        /// Enum constants of subentry. Null if no constants are defined or 
        /// if entry can not be written (e.g. TxPdo parameter).
        /// </summary>
        string[] GetEnumValues();

        /// <summary>
        /// Minimum value of subentry. See GetValue() for the result type. 
        /// Null if no value range is defined or if entry can not be written 
        /// (e.g. TxPdo parameter).
        /// </summary>
        object GetMinValue();

        /// <summary>
        /// Maximum value of subentry. See GetValue() for the result type. 
        /// Null if no value range is defined or if entry can not be written 
        /// (e.g. TxPdo parameter).
        /// </summary>
        object GetMaxValue();
    }
}
