/*
 * Master configuration tab for DAQ, defined only by its fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgDaqTabViewModel : WorkspaceViewModel
	{
		public MasterCfgDaqTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1800].Text;
			}
		}
	}
}
