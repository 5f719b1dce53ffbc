/*
 * Groups several sub-workspaces into one tab. The title is the explicit name when one is given;
 * otherwise it is the base class title, which the language-id constructor leaves to the base.
 */
using System.Collections.Generic;

namespace EcViewModel.TreeTabVM.RootVM
{
	public class MultiTabViewModel : WorkspaceViewModel
	{
		public string MultiTabName { get; set; }

		public MultiTabViewModel(MainDialogViewModel mvm, int langId, List<WorkspaceViewModel> subWorkspaces) : base(mvm, langId, subWorkspaces) { }

		public MultiTabViewModel(MainDialogViewModel mvm, string name, List<WorkspaceViewModel> subWorkspaces) : base(mvm, 0, subWorkspaces) 
		{
			MultiTabName = name;
		}

		public override string DisplayName
		{
			get
			{
				return MultiTabName ?? base.DisplayName;
			}
		}
	}
}
