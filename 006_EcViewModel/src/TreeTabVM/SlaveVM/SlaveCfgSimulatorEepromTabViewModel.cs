/*
 * Workspace tab view model whose only override is DisplayName, returning the text of LangMan entry
 * 6916 on every read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgSimulatorEepromTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgSimulatorEepromTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6916].Text; }
        }
    }
}
