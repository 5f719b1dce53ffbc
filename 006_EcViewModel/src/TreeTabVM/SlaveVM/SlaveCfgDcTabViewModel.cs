/*
 * Workspace tab view model adding nothing beyond a caption, which DisplayName takes from LangMan
 * entry 2500.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgDcTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgDcTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2500].Text; }
        }
    }
}
