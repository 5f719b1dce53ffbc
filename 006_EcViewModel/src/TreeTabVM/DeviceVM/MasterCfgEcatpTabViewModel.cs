/*
 * Master configuration tab for Ecatp, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgEcatpTabViewModel : WorkspaceViewModel
	{
		public MasterCfgEcatpTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1650].Text;
			}
		}
	}
}
