/*
 * Master performance diagnosis tab whose localized title depends on the multiTabMode flag passed
 * to its constructor.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterDiagPerformanceTabViewModel : WorkspaceViewModel
	{
		private bool _multiTabMode;
		public MasterDiagPerformanceTabViewModel(MainDialogViewModel mvm, bool multiTabMode) : base(mvm) { _multiTabMode = multiTabMode; }
		public override string DisplayName { get { return (_multiTabMode) ? LangMan[1150].Text : LangMan[1170].Text; } }
	}
}
