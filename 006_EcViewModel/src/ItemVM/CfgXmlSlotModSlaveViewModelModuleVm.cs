/*
 * A tree node for one gateway module, whose Entries are the module entries that can be selected.
 */
using System.Collections.Generic;

namespace EcViewModel.ItemVM
{
    public class CfgXmlSlotModSlaveViewModelModuleVm : CfgXmlSlotModSlaveViewModelBaseVm
    {
        public List<CfgXmlSlotModSlaveViewModelModuleEntryVm> Entries { get; set; }
    }
}
