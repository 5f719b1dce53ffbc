namespace EcViewPlugin
{
    /// <summary>
    /// Represents a MDP slot in the device tree. Corresponds to EcSlot objects.
    /// </summary>
    public interface IEcViewTreeMdp : IEcViewTreeNode
    {
        /// <summary>
        /// The slave owning the slot. 
        /// </summary>
        IEcViewTreeSlave GetSlave();

        // Note: GetName() returns MDP-Slot-Name.
        // Note: GetCustomProperty/SetCustomProperty: does not work (no implementation)
        uint GetSlotNr();
        /// <summary>
        /// Returns the ident of the module in this slot.
        /// </summary>
        uint GetModuleIdent();
        string GetModuleType();
        IEcViewPdo[] GetPdos();
        IEcViewPdo[] GetSafetyParaMapping();

        /// <summary>
        /// See EcViewMdpSlot.RelocatePdoIndex().
        /// </summary>
        uint RelocatePdoIndex(uint pdoIndex);
        /// <summary>
        /// Relocate methods map the module's generic indices to those of this slot.
        /// </summary>
        uint RelocatePdoEntryIndex(uint pdoIndex, uint pdoEntryIndex);
        uint RelocateCoeIndex(uint coeIndex);
    }
}
