/*
 * Supplies a workspace tab with a fixed caption; DisplayName returns the text of LangMan entry
 * 5900 each time it is read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagHistoryTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagHistoryTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[5900].Text; }
        }
    }
}
