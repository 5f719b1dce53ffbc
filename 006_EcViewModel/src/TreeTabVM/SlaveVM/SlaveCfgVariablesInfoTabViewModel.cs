/*
 * Supplies a workspace tab whose caption depends on whether it was built for a master; isMaster
 * has no default and cannot change later.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgVariablesInfoTabViewModel : WorkspaceViewModel
    {
		private readonly bool _isMaster;

        public SlaveCfgVariablesInfoTabViewModel(MainDialogViewModel mvm, bool isMaster)
            : base(mvm)
        {
            _isMaster = isMaster;
        }

        public override string DisplayName
        {
            get
            {
                // A non-master tab shows LangMan entry 2200, and a master tab shows entry 2201.
                if (!_isMaster) return LangMan[2200].Text;
                else return LangMan[2201].Text;
            }
        }
    }
}
