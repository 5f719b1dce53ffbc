/*
 * General slave diagnosis tab, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
	public class SlaveDiagGeneralTabViewModel : WorkspaceViewModel
	{
		public SlaveDiagGeneralTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[3300].Text;
			}
		}
	}
}
