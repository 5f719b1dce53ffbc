/*
 * Supplies a workspace tab with only a caption, LangMan entry 7000, which is the same entry
 * SlaveDiagMotionTabViewModel uses.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgMotionTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgMotionTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[7000].Text; }
        }
    }
}
