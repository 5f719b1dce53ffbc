/*
 * Workspace tab view model that overrides only DisplayName, reading the LangMan text at index
 * 2800.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgMdpTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgMdpTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2800].Text; }
        }
    }
}
