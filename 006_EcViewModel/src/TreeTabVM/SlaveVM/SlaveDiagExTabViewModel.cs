/*
 * Extended slave diagnosis tab, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
	public class SlaveDiagExTabViewModel : WorkspaceViewModel
	{
		public SlaveDiagExTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[3200].Text;
			}
		}
	}
}
