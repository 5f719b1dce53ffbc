namespace EcViewModel.ItemVM
{
    /// <summary>
    /// One row of the slot list; Slot.Index gives its identity for keeping the selection.
    /// </summary>
    public class CfgXmlSlotModSlaveViewModelSlotVm : CfgXmlSlotModSlaveViewModelBaseVm, ListSelectionHelper.IItem
    {
        public EcEniEngine.EcEniGatewayDevice.GatewaySlot Slot { get; set; }
        public EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry AssignedModuleEntry { get; set; }

        /// <summary>
        /// Returns a string key for this item in the ListSelectionHelper.
        /// </summary>
        public string ToListSelectionItem()
        {
            // A null slot gets key "Slot_0", the same key as slot index 0.
            return $"Slot_{(Slot != null ? Slot.Index : 0)}";
        }

        /// <summary>
        /// Update myself when another slot item has the same key.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // Copies the newer item's values into this instance so the bound row stays the same
            // object.
            ListSelectionHelper.CopyItemProperties(item, this, null);

            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged("");
        }
    }
}
