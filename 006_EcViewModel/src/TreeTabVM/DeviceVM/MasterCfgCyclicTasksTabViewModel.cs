/*
 * Master configuration tab for cyclic tasks; it adds nothing beyond a fixed localized title.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgCyclicTasksTabViewModel : WorkspaceViewModel
	{
		public MasterCfgCyclicTasksTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1400].Text;
			}
		}
	}
}
