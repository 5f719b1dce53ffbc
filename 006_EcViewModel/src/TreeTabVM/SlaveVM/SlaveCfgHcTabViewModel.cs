/*
 * Supplies a workspace tab whose sole addition is DisplayName, taken from the LangMan text at
 * index 2300.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgHcTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgHcTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2300].Text; }
        }
    }
}
