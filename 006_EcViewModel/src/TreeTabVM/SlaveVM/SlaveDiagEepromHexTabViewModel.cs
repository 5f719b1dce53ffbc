/*
 * Workspace tab view model whose only addition is DisplayName, returning the LangMan text held at
 * index 3800 on every read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagEepromHexTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagEepromHexTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[3800].Text; }
        }
    }
}
