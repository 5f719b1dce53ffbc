/*
 * Master configuration tab for scripts; only its localized title is defined here.
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgScriptsTabViewModel : WorkspaceViewModel
	{
		public MasterCfgScriptsTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1730].Text;
			}
		}
	}
}
