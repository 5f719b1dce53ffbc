/*
 * Supplies a workspace tab whose caption depends on a multi-tab flag that is set once at
 * construction and defaults to false.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagCoeTabViewModel : WorkspaceViewModel
    {

        private readonly bool _multiTabMode;

        public SlaveDiagCoeTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // Single-tab mode shows LangMan 3650; multi-tab mode shows 3656, the entry
                // SlaveDiagSoeTabViewModel also uses in multi-tab mode.
                if (!_multiTabMode) return LangMan[3650].Text;
                else return LangMan[3656].Text;

            }
        }
    }
}
