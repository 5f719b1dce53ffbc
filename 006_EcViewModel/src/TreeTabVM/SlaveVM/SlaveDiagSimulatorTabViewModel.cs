/*
 * Supplies a workspace tab that adds only a caption; DisplayName returns the text at LangMan index
 * 6900 on every read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagSimulatorTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagSimulatorTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6900].Text; }
        }
    }   
}
