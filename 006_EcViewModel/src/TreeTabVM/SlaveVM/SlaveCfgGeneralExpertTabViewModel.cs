/*
 * Workspace tab view model that adds only its caption, which DisplayName looks up as LangMan entry
 * 2100 on each read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgGeneralExpertTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgGeneralExpertTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2100].Text; }
        }
    }
}
