namespace EcViewPlugin
{
    /// <summary>
    /// Represents a gateway in the device tree. Corresponds to EC-GatewaySlave objects.
    /// </summary>
    public interface IEcViewTreeGateway : IEcViewTreeNode
    {
        /// <summary>
        /// The slave of the gateway. 
        /// </summary>
        IEcViewTreeSlave GetSlave();
        /// <summary>
        /// Catalog identity of the gateway device.
        /// </summary>
        string GetCatalogDeviceId();
        string GetCatalogDeviceName();
        string GetCatalogDeviceDescription();
    }
}
