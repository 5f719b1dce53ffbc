/*
 * Root properties tab; its title uses the same text entry as the welcome page tab.
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.RootVM
{
	public class RootPropertiesTabViewModel : WorkspaceViewModel
	{
		public RootPropertiesTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[325].Text;
			}
		}
	}
}
