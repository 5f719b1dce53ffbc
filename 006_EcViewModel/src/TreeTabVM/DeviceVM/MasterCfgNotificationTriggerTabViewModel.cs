/*
 * Notification trigger configuration tab. In multi-tab mode it shows its own title; otherwise it
 * uses the same text entry as MasterCfgTriggerTabViewModel.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgNotificationTriggerTabViewModel : WorkspaceViewModel
	{
		private readonly bool _multiTabMode;
		public MasterCfgNotificationTriggerTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false) : base(mvm) { _multiTabMode = multiTabMode; }
		public override string DisplayName { get { return (_multiTabMode) ? LangMan[1993].Text : LangMan[1990].Text; } }
	}
}
