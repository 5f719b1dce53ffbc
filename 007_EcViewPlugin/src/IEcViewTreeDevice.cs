namespace EcViewPlugin
{
    /// <summary>
    /// Represents a bus in the device tree. Corresponds to EC-Master objects.
    /// </summary>
    public interface IEcViewTreeDevice : IEcViewTreeNode
    {
        /// <summary>
        /// The slaves of the bus.
        /// </summary>
        IEcViewTreeSlave[] GetSlaves();

        /// <summary>
        /// The copylinks to the slaves.
        /// </summary>
        IEcViewCopyLink[] GetCopyLinks();
        /// <summary>
        /// The bool result reports whether the host accepted the links.
        /// </summary>
        bool SetCopyLinks(IEcViewCopyLink[] copyLinks);
    }
}
