/*
 * Device properties tab whose title switches between two localized texts, depending on whether the
 * device is a simulator.
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class DevicePropertiesTabViewModel : WorkspaceViewModel
	{
		private readonly bool _isSimulator;
		public DevicePropertiesTabViewModel(MainDialogViewModel mvm, bool isSimulator) : base(mvm) { _isSimulator = isSimulator; }
		public override string DisplayName { get { return (_isSimulator) ? LangMan[1701].Text : LangMan[1000].Text; } }
	}
}
