/*
 * Master configuration tab for trace data, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterCfgTraceDataTabViewModel : WorkspaceViewModel
	{
		public MasterCfgTraceDataTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1200].Text;
			}
		}
	}
}
