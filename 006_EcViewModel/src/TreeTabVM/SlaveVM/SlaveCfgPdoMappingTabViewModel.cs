/*
 * Supplies a workspace tab whose caption depends on a multi-tab flag that is fixed at construction
 * and defaults to false.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgPdoMappingTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;

        public SlaveCfgPdoMappingTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
        }

        public override string DisplayName
        {
            get {
                // Single-tab mode, the default, shows LangMan entry 2900; multi-tab mode switches
                // to entry 6801.
                if (!_multiTabMode) return LangMan[2900].Text;
                else return LangMan[6801].Text;
                
            }
        }
    }
}
