namespace EcViewPlugin
{
    /// <summary>
    /// Represents a slave in the device tree. For gateway slaves
    /// @see IEcViewTreeGateway
    /// </summary>
    public interface IEcViewTreeSlave : IEcViewTreeNode
    {
        /// <summary>
        /// The parent device this slave belongs to.
        /// </summary>
        IEcViewTreeDevice GetDevice();

        // Note: GetName() returns ESI-Device-Name.
        // Note: GetCustomProperty/SetCustomProperty: works.
        uint GetAddress();
        /// <summary>
        /// Vendor id, product code and revision together identify the device description.
        /// </summary>
        uint GetVendorId();
        string GetVendorName();
        uint GetProductCode();
        uint GetRevisionNo();

        // Feature support
        bool IsSupported(EEcViewTreeSlaveFeature feature);

        /// <summary>
        /// MDP slots of a modular slave.
        /// </summary>
        IEcViewTreeMdp[] GetMdps();

        // Gets the gateways (children slaves) of the slave. Null if slave is no gateway master.
        IEcViewTreeGateway[] GetGateways();

        /// <summary>
        /// Enum constant names for a datatype name as returned by GetDataType.
        /// </summary>
        string[] GetEnumConstantsOfDatatype(string datatype);

        /// <summary>
        /// Returns the offset of the specified PDO Entry within the Process Image in bits. 
        /// Returns null if PDO Entry is not found.
        /// </summary>
        uint? GetPdoOffset(bool isOutput, uint pdoIndex, uint? pdoEntryIndex, uint? pdoEntrySubIndex);

        /// <summary>
        /// All PDOs of the Slave (e.g. 0x1C13, 0x1C12)
        /// </summary>
        IEcViewPdo[] GetPdos();
        /// <summary>
        /// The bool result reports whether the host accepted the PDOs.
        /// </summary>
        bool SetPdos(IEcViewPdo[] pdos);

        /// <summary>
        /// All CoE OD entries of the Slave.
        /// </summary>
        IEcViewCoeOdEntry[] GetCoeOdEntries();
    }
}
