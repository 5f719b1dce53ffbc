namespace EcViewPlugin
{
    /// <summary>
    /// Source and destination have equal bit size; read-only when both sides are inputs or both are
    /// outputs.
    /// </summary>
    public interface IEcViewCopyLink
    {
        /// <summary>
        /// The copy link source entry.
        /// </summary>
        IEcViewCopyLinkEntry GetSrc();

        /// <summary>
        /// The copy link destination entry.
        /// </summary>
        IEcViewCopyLinkEntry GetDst();

        /// <summary>
        /// The bit size of both the source and the destination entry.
        /// </summary>
        uint GetBitSize();

        /// <summary>
        /// Is this copy link read only. 
        /// True for mode PDO_LINK_IN_IN or PDO_LINK_OUT_OUT.
        /// False for mode PDO_LINK_IN_OUT or PDO_LINK_OUT_IN.
        /// </summary>
        bool GetIsReadOnly();
    }
}
