/*
 * A leaf item for one module entry, holding the gateway entry data that ApplySlot passes to the
 * gateway.
 */
namespace EcViewModel.ItemVM
{
    public class CfgXmlSlotModSlaveViewModelModuleEntryVm : CfgXmlSlotModSlaveViewModelBaseVm
    {
        public EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry ModuleEntryData { get; set; }
    }
}
