namespace EcViewPlugin
{
    /// <summary>
    /// Base of all tree nodes. Custom property support differs by node type, as noted on
    /// IEcViewTreeMdp and IEcViewTreeSlave.
    /// </summary>
    public interface IEcViewTreeNode
    {
        /// <summary>
        /// Name of this node.
        /// </summary>
        string GetName();

        string GetCustomProperty(string name);
        void SetCustomProperty(string name, string value);
    }
}
