/*
 * Master configuration tab for motion, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgMotionTabViewModel : WorkspaceViewModel
	{
		public MasterCfgMotionTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1750].Text;
			}
		}
	}
}
