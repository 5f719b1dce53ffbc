using System.Collections.Generic;
using EcViewModel.ItemVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Asks for the network adapter to connect with; in DIAG boot mode also for the requested
    /// master state and the diagnosis cycle time. Starts with the values of the master page.
    /// </summary>
    public class ConnectionOptionsDialogViewModel : DialogViewModelBase
    {
        public ConnectionOptionsDialogViewModel(CfgMasterGeneralViewModel masterGeneralVm)
        {
            NetworkAdapters = masterGeneralVm.SortedNetworkAdapters;
            SelectedNetworkAdapter = masterGeneralVm.SelectedNetworkAdapter;
            MasterStates = masterGeneralVm.StateList;
            SelectedMasterState = masterGeneralVm.SelectedState;
            MasterCycleTimes = masterGeneralVm.MasterCycleTimeList;
            SelectedMasterCycleTime = masterGeneralVm.SelectedDiagnosisCycleTime.ToString();
        }

        public List<CfgMasterGeneralViewModel.NetworkAdapterProperties> NetworkAdapters { get; private set; }

        public CfgMasterGeneralViewModel.NetworkAdapterProperties SelectedNetworkAdapter { get; set; }

        /// <summary>
        /// Master state and cycle time are asked for only in DIAG boot mode.
        /// </summary>
        public bool IsDiagMode
        {
            get { return ViewModelSettings.BootMode == BootMode.DIAG; }
        }

        public string[] MasterStates { get; private set; }

        public string SelectedMasterState { get; set; }

        public string[] MasterCycleTimes { get; private set; }

        public string SelectedMasterCycleTime { get; set; }

        public override bool CanOk
        {
            get
            {
                uint cycleTime;
                return SelectedNetworkAdapter != null && (!IsDiagMode || uint.TryParse(SelectedMasterCycleTime, out cycleTime));
            }
        }
    }
}
