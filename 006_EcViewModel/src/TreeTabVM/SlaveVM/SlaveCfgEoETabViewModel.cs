/*
 * Supplies a workspace tab with a fixed caption; DisplayName reads LangMan entry 2600, and nothing
 * else is added.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgEoETabViewModel : WorkspaceViewModel
    {
        public SlaveCfgEoETabViewModel(MainDialogViewModel mvm) : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2600].Text; }
        }
    }
}
