/*
 * Supplies a workspace tab whose caption depends on a multi-tab flag that is fixed at construction
 * and defaults to false.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveDiagEepromTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;

        public SlaveDiagEepromTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // Single-tab mode shows LangMan entry 3802; multi-tab mode uses entry 3400
                // instead.
                if (!_multiTabMode) return LangMan[3802].Text;
                else return LangMan[3400].Text;
                
            }
        }
    }
}
