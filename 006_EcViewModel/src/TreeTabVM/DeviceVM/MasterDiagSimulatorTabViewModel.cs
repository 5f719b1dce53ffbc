/*
 * Master diagnosis tab for the simulator; its title shares a text entry with
 * MasterCfgSimulatorTabViewModel.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterDiagSimulatorTabViewModel : WorkspaceViewModel
	{
		public MasterDiagSimulatorTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1700].Text;
			}
		}
	}
}
