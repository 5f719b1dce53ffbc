/*
 * Supplies a workspace tab that overrides only DisplayName, which reads LangMan entry 6100 on each
 * get.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagFoeTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagFoeTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6100].Text; }
        }
    }
}
