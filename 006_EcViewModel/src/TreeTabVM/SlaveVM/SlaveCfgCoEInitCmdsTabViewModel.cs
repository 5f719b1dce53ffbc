/*
 * Supplies a workspace tab whose only added behavior is its caption: DisplayName reads the LangMan
 * entry at index 2400 on each get.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgCoEInitCmdsTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgCoEInitCmdsTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2400].Text; }
        }
    }
}
