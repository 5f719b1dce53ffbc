/*
 * Workspace tab view model whose sole override, DisplayName, returns the text stored at LangMan
 * index 2700.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgEcatpTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgEcatpTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2700].Text; }
        }
    }
}
