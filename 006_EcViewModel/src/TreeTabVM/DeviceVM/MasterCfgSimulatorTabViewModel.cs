/*
 * Master configuration tab for the simulator; its title shares a text entry with
 * MasterDiagSimulatorTabViewModel.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgSimulatorTabViewModel : WorkspaceViewModel
	{
		public MasterCfgSimulatorTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1700].Text;
			}
		}
	}
}
