/*
 * Supplies a workspace tab that overrides only DisplayName, which returns the LangMan text stored
 * at index 5800.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagAoeTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagAoeTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[5800].Text; }
        }

      
    }

}
