/*
 * Slave diagnosis tab for ESC registers, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
	public class SlaveDiagEscRegTabViewModel : WorkspaceViewModel
	{
		public SlaveDiagEscRegTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[3100].Text;
			}
		}
	}
}
