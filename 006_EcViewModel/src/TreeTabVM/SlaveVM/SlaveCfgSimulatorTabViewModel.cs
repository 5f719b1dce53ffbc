/*
 * Supplies a workspace tab with a fixed caption; DisplayName reads LangMan entry 6914, and nothing
 * else is overridden.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgSimulatorTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgSimulatorTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6914].Text; }
        }
    }
}
