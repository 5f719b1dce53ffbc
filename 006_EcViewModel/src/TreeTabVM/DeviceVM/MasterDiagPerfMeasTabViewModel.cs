/*
 * Master diagnosis tab for performance measurement; only its localized title is defined.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterDiagPerfMeasTabViewModel : WorkspaceViewModel
	{
		public MasterDiagPerfMeasTabViewModel(MainDialogViewModel mvm) : base(mvm) { }

		public override string DisplayName { get { return LangMan[1181].Text; } }
	}
}
