/*
 * Supplies a workspace tab that adds only a caption, read from LangMan entry 6915 each time
 * DisplayName is used.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgSimulatorCoeTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgSimulatorCoeTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6915].Text; }
        }
    }
}
