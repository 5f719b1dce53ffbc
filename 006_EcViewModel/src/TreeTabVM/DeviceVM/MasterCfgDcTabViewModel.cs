/*
 * Master configuration tab for DC; only its localized title is defined here.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgDcTabViewModel : WorkspaceViewModel
	{
		public MasterCfgDcTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1300].Text;
			}
		}
	}
}
