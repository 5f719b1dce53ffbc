namespace EcViewPlugin
{
    /// <summary>
    /// Representation of the PDO Assignment Object (e.g. 0x1C13 of Slave).
    /// </summary>
    public interface IEcViewPdo
    {
        /// <summary>
        /// Name of the PDO.
        /// </summary>
        string GetName();

        /// <summary>
        /// Object index of the PDO.
        /// </summary>
        uint GetIndex();

        /// <summary>
        /// First (True, Output, RxPDO, receive PDO) or second group (False, Input, TxPDO, transmit PDO).
        /// Currently always False, i.e. in 1st group (TxPDO or Input).
        /// </summary>
        bool GetIsOutput();

        /// <summary>
        /// All PDO entries.
        /// </summary>
        IEcViewPdoEntry[] GetEntries();
    }
}
