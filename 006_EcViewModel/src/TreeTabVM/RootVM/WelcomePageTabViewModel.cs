/*
 * Welcome page tab; its title uses the same text entry as the root properties tab.
 */
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.RootVM
{
	public class WelcomePageTabViewModel : WorkspaceViewModel
	{
		public WelcomePageTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[325].Text;
			}
		}
	}
}
