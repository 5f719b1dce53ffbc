/*
 * Supplies a workspace tab whose caption switches on a multi-tab flag that is set once in the
 * constructor and is false by default.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgSoeOdTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;

        public SlaveCfgSoeOdTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // Single mode shows LangMan 6300, shared with SlaveDiagSoeTabViewModel; multi mode
                // shows 3603, the same entry SlaveCfgCoeOdTabViewModel uses in multi-tab mode.
                if (!_multiTabMode) return LangMan[6300].Text;
                else return LangMan[3603].Text;

            }
        }
    }    
}
