/*
 * Master diagnosis tab for DAQ, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterDiagDaqTabViewModel : WorkspaceViewModel
	{
		public MasterDiagDaqTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1880].Text;
			}
		}
	}
}
