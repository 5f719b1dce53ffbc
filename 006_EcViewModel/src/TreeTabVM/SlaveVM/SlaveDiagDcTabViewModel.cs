/*
 * Supplies a workspace tab that adds only a caption; each read of DisplayName returns the text of
 * LangMan entry 3950.
 */
using System.Windows;
using SeldaLor;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagDcTabViewModel : WorkspaceViewModel
    {
        public SlaveDiagDcTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[3950].Text; }
        }
    }   
}
