/*
 * Trigger configuration tab whose localized title changes in multi-tab mode; the other title is
 * shared with the notification trigger tab.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgTriggerTabViewModel : WorkspaceViewModel
	{
		private readonly bool _multiTabMode;
		public MasterCfgTriggerTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false) : base(mvm) { _multiTabMode = multiTabMode;}
		public override string DisplayName { get { return (_multiTabMode) ? LangMan[1991].Text : LangMan[1990].Text; } }
	}
}
