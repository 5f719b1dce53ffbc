/*
 * Supplies a workspace tab that contributes only its caption: DisplayName returns the text at
 * LangMan index 6917 on each read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgSimulatorRegisterTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgSimulatorRegisterTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6917].Text; }
        }

    }
}
