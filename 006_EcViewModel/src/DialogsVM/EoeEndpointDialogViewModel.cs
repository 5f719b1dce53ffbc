using System.Collections.Generic;
using EcViewModel.ItemVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the EoE endpoint: whether the endpoint driver is used and which TAP adapter it is
    /// bound to. Installed is false when no TAP adapter exists.
    /// </summary>
    public class EoeEndpointDialogViewModel : DialogViewModelBase
    {
        public bool Installed { get; set; }

        public bool UseEoeEndpoint { get; set; }

        public List<CfgMasterGeneralViewModel.NetworkAdapterProperties> NetworkAdapters { get; set; }

        public CfgMasterGeneralViewModel.NetworkAdapterProperties AssignedNetworkAdapter { get; set; }
    }
}
