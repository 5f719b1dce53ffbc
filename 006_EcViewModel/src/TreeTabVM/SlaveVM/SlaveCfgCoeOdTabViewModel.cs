/*
 * Supplies a workspace tab whose caption depends on two flags fixed at construction; both default
 * to false, which gives the LangMan 3600 caption.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgCoeOdTabViewModel : WorkspaceViewModel
    {
        private readonly bool _multiTabMode;
        private readonly bool _isMaster;

        public SlaveCfgCoeOdTabViewModel(MainDialogViewModel mvm, bool multiTabMode = false, bool isMaster = false)
            : base(mvm)
        {
            _multiTabMode = multiTabMode;
            _isMaster = isMaster;
        }

        public override string DisplayName
        {
            get {
                // _isMaster is checked first, so a master tab shows entry 3639 even in multi-tab
                // mode; otherwise it shows 3600, or 3603 in multi-tab mode.
                if (_isMaster)
                    return LangMan[3639].Text;

                if (!_multiTabMode) return LangMan[3600].Text;
                else return LangMan[3603].Text;

            }
        }
    }
}
