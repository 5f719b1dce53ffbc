/*
 * Supplies a workspace tab whose caption depends on a multi-tab flag that is fixed by the
 * constructor and false unless passed.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagCoeSdoInfoTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;

        public SlaveDiagCoeSdoInfoTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // The default single-tab mode shows LangMan entry 3600, the same entry as
                // SlaveCfgCoeOdTabViewModel in single mode; multi-tab mode shows 3605.
                if (!_multiTabMode) return LangMan[3600].Text;
                else return LangMan[3605].Text;
                
            }
        }
    }
}
