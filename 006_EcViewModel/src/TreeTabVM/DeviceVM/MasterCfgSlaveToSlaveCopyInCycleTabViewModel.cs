/*
 * Master configuration tab for in-cycle slave-to-slave copy; it defines only a fixed localized
 * title.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgSlaveToSlaveCopyInCycleTabViewModel : WorkspaceViewModel
	{
		public MasterCfgSlaveToSlaveCopyInCycleTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1121].Text;
			}
		}
	}
}
