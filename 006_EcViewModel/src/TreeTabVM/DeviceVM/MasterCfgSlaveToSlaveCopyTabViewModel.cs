/*
 * Slave-to-slave copy configuration tab whose localized title depends on whether it is shown in
 * multi-tab mode.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgSlaveToSlaveCopyTabViewModel : WorkspaceViewModel
	{
		private readonly bool _multiTabMode;
		public MasterCfgSlaveToSlaveCopyTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false) : base(mvm) { _multiTabMode = multiTabMode; }
		public override string DisplayName { get { return (_multiTabMode) ? LangMan[1120].Text : LangMan[1100].Text; } }
	}
}
