/*
 * Supplies a workspace tab whose caption switches on a multi-tab flag that is set by the
 * constructor and false by default.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagSoeTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;

        public SlaveDiagSoeTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // Single-tab mode shows 6300, shared with SlaveCfgSoeOdTabViewModel; multi-tab
                // mode shows 3656, shared with SlaveDiagCoeTabViewModel.
                if (!_multiTabMode) return LangMan[6300].Text;
                else return LangMan[3656].Text;

            }
        }
    }   
}
