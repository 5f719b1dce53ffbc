namespace EcEniEngine
{
    /// <summary>
    /// Index ranges of the CoE communication area.
    /// </summary>
    internal static class OdIndexHelper
    {
        /// <summary>
        /// Receive PDO communication parameters lie at 0x1400-0x15FF, transmit PDO communication
        /// parameters at 0x1800-0x19FF.
        /// </summary>
        public static bool IsPdoCommunicationParameterIndex(uint index)
        {
            return (index >= 0x1400 && index <= 0x15FF) || (index >= 0x1800 && index <= 0x19FF);
        }
    }
}
