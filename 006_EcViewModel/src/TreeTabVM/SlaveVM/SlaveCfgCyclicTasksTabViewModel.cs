/*
 * Supplies a workspace tab that only overrides its caption, reading LangMan entry 6000 each time
 * DisplayName is read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgCyclicTasksTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgCyclicTasksTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6000].Text; }
        }
    }
}
